/*
 * Template scopes Personal (0), Team, Organization and System (3), with fixed values.
 */
namespace GalneRen.Core.Domain;

public enum TemplateScope
{
    Personal = 0,
    Team = 1,
    Organization = 2,
    System = 3
}
