/*
 * Heading levels one to nine, plus a Normal level for ordinary text.
 */
namespace BraviNo.Rest.Entities.Reporting
{
    enum HeadingTypes
    {
        Heading1,
        Heading2,
        Heading3,
        Heading4,
        Heading5,
        Heading6,
        Heading7,
        Heading8,
        Heading9,
        Normal
    }
}
