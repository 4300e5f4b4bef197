using System;

namespace Roam.Infrastructure
{
    /// <summary>
    /// Attribute that attaches a page type to whatever it decorates, exposed through PageType.
    /// </summary>
    public class PageAttribute : Attribute
    {
        public Type PageType { get; }

        public PageAttribute(Type pageType)
        {
            PageType = pageType;
        }
    }
}
