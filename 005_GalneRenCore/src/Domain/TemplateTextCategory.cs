/*
 * Template text categories; ActivityReport holds 8 and sits after Other at 7, so Other is not the
 * highest value.
 */
namespace GalneRen.Core.Domain;

public enum TemplateTextCategory
{
    General = 0,
    Spfh = 1,
    SupervisedContact = 2,
    NetworkWork = 3,
    HelpPlan = 4,
    Phone = 5,
    Documentation = 6,
    Other = 7,
    ActivityReport = 8
}
