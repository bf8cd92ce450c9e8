using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using BridaLor;

namespace PelteMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioRecorderPage : ContentPage
    {
    }
}
