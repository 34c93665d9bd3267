using System.Windows.Forms;

namespace ZalnoRex.Services.Navigation
{
    public class NavigationService
    {
        private readonly Control body;

        public NavigationService(Control body)
        {
            this.body = body;
        }

        /// <summary>
        /// Replaces what the body shows with the given view.
        /// </summary>
        public void Navigate(UserControl view)
        {
            this.body.Controls.Clear();
            view.Dock = DockStyle.Fill;
            this.body.Controls.Add(view);
        }
    }
}
