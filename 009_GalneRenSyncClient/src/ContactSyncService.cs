/*
 * Enumerates conflict-resolution choices and possible credential login outcomes.
 */
namespace GalneRen.Sync.Client;

public enum ConflictResolution { KeepMine, TakeServer, Merged }

public enum CredentialLoginResult { Success, Failed, MfaRequired, PasskeyRequired, PasswordChangeRequired, SsoRequired }
