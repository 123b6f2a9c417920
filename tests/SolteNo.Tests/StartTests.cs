// Job 1 of shared/jobs.md, with network: the app's start.
using SolteNo.Views.Login;
using SolteNo.Views.Ofertas;
using Xamarin.Forms;

namespace SolteNo.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_shows_the_offers_in_the_side_menu_page_with_the_login_on_top()
        {
            // No server is passed, so the app's calls fail at once; the start must still build its
            // pages without ending or logging errors.
            using var phone = TestPhone.Start();

            // The pages are read on the UI thread, and each NavigationPage wrapper is removed so
            // the side-menu root and the page shown in its detail can be checked by type.
            var (main, detail, modals) = phone.OnUi(() =>
            {
                var root = phone.App.MainPage is NavigationPage navigation ? navigation.RootPage : phone.App.MainPage;
                var side = root as MasterDetailPage;
                var shown = side?.Detail is NavigationPage inner ? inner.CurrentPage : side?.Detail;
                return (root, shown, phone.App.MainPage.Navigation.ModalStack.ToList());
            });
            Assert.IsType<MainPage>(main);
            Assert.IsType<OfertasEmpleoPage>(detail);
            // Exactly one modal, the login, sits on top of the offers.
            Assert.IsType<LoginPage>(Assert.Single(modals));
            Assert.IsType<LoginPage>(phone.CurrentPage);
            Assert.Contains("[botón] SALTAR", phone.Screen);
            Assert.False(phone.Phone.Ended);
            Assert.Empty(phone.Phone.Errors);
        }
    }
}
