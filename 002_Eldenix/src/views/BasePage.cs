/*
 * Base for pages shown in a BasePageHostWindow: it keeps the host passed in and forwards page
 * switches, block and unblock to it, while the open, close, activation, title and block-reason
 * hooks do nothing or return an empty string unless a page overrides them.
 */
namespace Eldenix.views
{
    public abstract class BasePage : BaseUserControl
    {
        protected readonly BasePageHostWindow hostWindow;
        public virtual void OnOpened(){ }
        public virtual void OnClosed() { }

        public virtual void OnWindowActivated(){ }
        public virtual void OnWindowDeactivated(){ }

        public virtual string getTitle(){ return string.Empty; }
        public virtual string getBlockReason() { return string.Empty; }

        public BasePage(BasePageHostWindow _hostWindow)
        {
            hostWindow = _hostWindow;
        }

        public void switchPage(BasePage _page)
        {
            hostWindow.switchPage(_page);
        }

        public void block(string _blockReason)
        {
            hostWindow.block(_blockReason);
        }

        public void unblock()
        {
            hostWindow.unblock();
        }
    }
}
