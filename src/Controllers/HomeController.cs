/*
 * Each load gives the home screen a new HomeInfo model and returns an empty string.
 */
using System.Collections.Generic;
using MonoCross.Navigation;
using ProPresenter;

namespace TelnoBex.Controllers
{
    // "Home": the home screen.
    public class HomeController : MXController<HomeInfo>
    {
        public override string Load(Dictionary<string, string> parameters)
        {
            Model = new HomeInfo();
            return string.Empty;
        }
    }
}
