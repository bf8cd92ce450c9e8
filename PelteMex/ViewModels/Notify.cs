using System.Collections.Concurrent;
using PelteMex;
using FontNoice;
using System.Linq.Expressions;
using Xamarin.Forms.Internals;
using Newtonsoft.Json.Linq;


namespace PelteMex.ViewModels
{
    // A custom delegate prototype to insert callbacks into the view.
    public delegate void Notify();

}
