/*
 * Documentation types with fixed values 0 to 8; Progress, at 0, is the default.
 */
namespace GalneRen.Core.Domain;

public enum DocumentationType
{
    Progress = 0,
    Contact = 1,
    Conversation = 2,
    Phone = 3,
    HelpPlan = 4,
    Network = 5,
    Free = 6,
    ChildProtection = 7,
    DevelopmentReport = 8
}
