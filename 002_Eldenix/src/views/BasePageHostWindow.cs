/*
 * Base for windows that show one BasePage at a time inside a named ContentPresenter and can cover
 * it with a blocker that shows a reason. Window activation, deactivation, closing and language
 * changes are passed on to the current page. switchPage runs the page lifecycle in a fixed order.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eldenix.views {
    public abstract class BasePageHostWindow : BaseWindow {

        private BasePage currentPage;

        private ContentPresenter contentPresenter;
        private FrameworkElement blocker;
        private TextBlock textBlockReason;

        public virtual string getTitle() { return string.Empty; }

        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);

            // Looks up elements by their XAML names. The derived window's markup must define
            // contentPresenter; blocker and textBlockReason are optional and are checked for null
            // before use.
            contentPresenter = (ContentPresenter)FindName("contentPresenter");
            blocker = (FrameworkElement)FindName("blocker");
            textBlockReason = (TextBlock)FindName("textBlockReason");
        }

        protected override void OnClosed(System.EventArgs e) {
            base.OnClosed(e);
            if (currentPage != null) {
                currentPage.OnClosed();
            }
        }

        protected override void OnActivated(System.EventArgs e) {
            base.OnActivated(e);
            if (currentPage != null) {
                currentPage.OnWindowActivated();
            }
        }

        protected override void OnDeactivated(System.EventArgs e) {
            base.OnDeactivated(e);
            if (currentPage != null) {
                currentPage.OnWindowDeactivated();
            }
        }

        /// <summary>
        /// Order matters here. The old page gets OnClosed before it is replaced, and the new page
        /// goes into the presenter before OnOpened. It gets OnWindowActivated straight away only if
        /// the window already has focus, because OnActivated will not fire again for it.
        /// </summary>
        public void switchPage(BasePage _page) {
            unblock();

            if (currentPage != null) {
                currentPage.OnClosed();
            }

            currentPage = _page;

            updateTitle();

            contentPresenter.Content = currentPage;
            currentPage.OnOpened();
            
            if (IsActive) {
                currentPage.OnWindowActivated();
            }
        }

        private void updateTitle() {
            // A page with an empty title falls back to the window's own getTitle, which returns
            // empty unless a subclass overrides it.
            if (currentPage.getTitle() != string.Empty) {
                Title = currentPage.getTitle();
            } else {
                Title = getTitle();
            }
        }

        public void block(string _blockReason) {
            if (blocker != null) {
                // Only acts when the window defines a blocker. The page stays loaded and is merely
                // hidden.
                contentPresenter.Visibility = Visibility.Collapsed;
                blocker.Visibility = Visibility.Visible;
                if (textBlockReason != null) {
                    textBlockReason.Text = _blockReason;
                }
            }
        }

        public void unblock() {
            if (blocker != null) {
                contentPresenter.Visibility = Visibility.Visible;
                blocker.Visibility = Visibility.Collapsed;
            }
        }

        protected override void OnLocalized() {
            if (currentPage != null) {
                updateTitle();
                if (textBlockReason != null) {
                    // Asks the page for its block reason again so the text follows the new
                    // language. This also runs while unblocked, when the blocker is hidden.
                    textBlockReason.Text = currentPage.getBlockReason();
                }
            }
        }
    }
}
