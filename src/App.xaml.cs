/*
 * Reads the host page's startup settings into private fields behind read-only properties, then
 * shows MainPage; the fields are filled only when Startup fires, so the properties hold their
 * defaults until then.
 */
using System.Windows;

namespace BelteVia
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays false when the key is missing, and a value other than "true" or "false" also
        /// leaves it false, since bool.TryParse writes false on failure.
        /// </summary>
        private bool _showDemo = false;
        private string _seatDataUrl;
        private string _submitUrl;
        private string _userName;

        public bool ShowDemo
        {
            get { return _showDemo; }
        }

        public string SeatDataURL
        {
            get { return _seatDataUrl; }
        }

        public string SubmitUrl
        {
            get { return _submitUrl; }
        }

        public string UserName
        {
            get { return _userName; }
        }

        public App()
        {
            this.Startup += this.Application_Startup;
            InitializeComponent();
        }

        // The settings come from the host page's initParams, under keys spelled like the members.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string showDemo;
            if (e.InitParams.TryGetValue("ShowDemo", out showDemo))
                bool.TryParse(showDemo, out _showDemo);
            // A missing key leaves its field null, because TryGetValue sets the out value to
            // default.
            e.InitParams.TryGetValue("SeatDataURL", out _seatDataUrl);
            e.InitParams.TryGetValue("SubmitUrl", out _submitUrl);
            e.InitParams.TryGetValue("UserName", out _userName);

            // Set after the reads, so the settings are already filled when MainPage is
            // constructed.
            this.RootVisual = new MainPage();
        }
    }
}
