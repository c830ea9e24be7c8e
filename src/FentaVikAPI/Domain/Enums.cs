/*
 * Target application; it picks file extension and path-length limit.
 */
namespace FentaVikAPI.Domain.Enums
{
    public enum ApplicationTypes
    {
        Word,
        Excel,
        PowerPoint,
        Outlook
    }
}
