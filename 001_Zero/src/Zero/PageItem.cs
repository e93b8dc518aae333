/*
 * Pairs a title and icon source with a Type for page items.
 */
using System;
using Xamarin.Forms;

namespace zero
{
    public class PageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
    }
}
