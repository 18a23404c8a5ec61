/*
 * Xamarin.Forms content page whose layout is compiled from XAML at build time and whose title is
 * set to Stock Requests.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TOWNSHIP_APP.ContentPages {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class StockRequestApproval : global::Xamarin.Forms.ContentPage {
        public StockRequestApproval() {
            // Runs first, so the title set below replaces any title given in the XAML markup.
            this.InitializeComponent();
            this.Title = "Stock Requests";
        }
    }
}
