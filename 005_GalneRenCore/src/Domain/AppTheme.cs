/*
 * Theme choice with System at 0, so an unset value means System.
 */
namespace GalneRen.Core.Domain;

public enum AppTheme
{
    System = 0,
    Light = 1,
    Dark = 2
}
