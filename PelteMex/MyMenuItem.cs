using PelteMex.Models;
using Xamarin.Forms;

namespace PelteMex
{
    /// <summary>
    /// Entry of the shell's flyout that stands for a site.
    /// </summary>
    public class MyMenuItem : MenuItem
    {
        public Site Tag { get; set; }
    }
}
