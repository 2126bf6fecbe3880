/*
 * Shows log entries in a WPF window. Typed entries from Log become LogItemView rows in a list, raw
 * connection messages are appended to a rich text box, and the connection state is shown as text.
 * The constructor subscribes to the three sources and then replays each cache through the same
 * handlers, and OnClosing unsubscribes them. Toggle buttons filter rows by type, with an all
 * button that excludes the per-type buttons, and the status bar keeps a counter for each type.
 */
using System;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Eldenix.Utils;
using Eldenix.Connection;

namespace Eldenix.Logs
{
    public partial class LogWindow : BaseWindow
    {
        /// <summary>
        /// Backing list of the list view; in this code rows are only added, in arrival order, and
        /// are cleared on close.
        /// </summary>
        private ObservableCollection<LogItemView> entityList;

        /// <summary>
        /// Per-type totals for the status bar, incremented only in Log_NewMessage, while sb_all
        /// reads entityList.Count directly.
        /// </summary>
        private int excCount;
        private int toServerCount;
        private int fromServerCount;
        private int debugCount;

        /// <summary>
        /// Set by colorize; while true, each new row is coloured as it arrives instead of staying
        /// black.
        /// </summary>
        private bool isColorized;

        #region Constructor

        public LogWindow() : base()
        {
            InitializeComponent();
            this.entityList = new ObservableCollection<LogItemView>();
            lv_log.ItemsSource = entityList;

            // Handlers are attached and colorize runs before the caches are replayed, so replayed
            // rows are counted, filtered and coloured by the same path as live ones.
            Log.NewMessage += Log_NewMessage;
            ConnectionLog.NewMessage += ConnectionLog_NewMessage;
            App.getConnectionManager.ConnectionAbilityChanged += ConnectionManager_ConnectionAbilityChanged;
            text_con_state.Text = App.getConnectionManager.getConnectionAbility.ToString();
            
            colorize();
                        
            foreach (LogItem _entity in Log.getCache())
            {
                Log_NewMessage(_entity);
            }
            foreach (string _msg in ConnectionLog.getCache())
            {
                ConnectionLog_NewMessage(_msg);
            }
        }

        #endregion

        /// <summary>
        /// Detaches the three handlers so the event sources stop referencing this window once it
        /// closes, then drops the rows.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            Log.NewMessage -= Log_NewMessage;
            ConnectionLog.NewMessage -= ConnectionLog_NewMessage;
            App.getConnectionManager.ConnectionAbilityChanged -= ConnectionManager_ConnectionAbilityChanged;

            lv_log.ItemsSource = null;
            entityList.Clear();
        }

        /// <summary>
        /// Wraps the record in a row, updates the totals and sets the row's visibility: a row is
        /// hidden only when both the all button and its type's button are unchecked. For example,
        /// with all off and EXCEPTION on, an exception row is visible and a DEBUG row is collapsed.
        /// A type outside the four cases is counted only in sb_all and its visibility is left
        /// unset.
        /// </summary>
        private void Log_NewMessage(LogItem _entity)
        {            
            LogItemView view = new LogItemView(_entity);
            entityList.Add(view);
            if (isColorized)
            {
                view.Coloring();
            }

            sb_all.Text = entityList.Count.ToString();
            switch (_entity.type)
            {
                case LogItemType.EXCEPTION:
                    { 
                        sb_exc.Text = (++excCount).ToString();

                        // IsChecked is a nullable bool, so an indeterminate button is not equal to
                        // false and counts as showing.
                        view.Visibility =
                            ( (tbtn_all.IsChecked == false) && (tbtn_exc.IsChecked == false) )
                            ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    }
                case LogItemType.TO_SERVER:
                    {   
                        sb_to_server.Text = (++toServerCount).ToString();

                        view.Visibility =
                            ((tbtn_all.IsChecked == false) && (tbtn_to_server.IsChecked == false))
                            ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    }
                case LogItemType.FROM_SERVER:
                    {   
                        sb_from_server.Text = (++fromServerCount).ToString();

                        view.Visibility =
                            ((tbtn_all.IsChecked == false) && (tbtn_from_server.IsChecked == false))
                            ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    }
                case LogItemType.DEBUG:
                    { 
                        sb_debug.Text = (++debugCount).ToString();

                        view.Visibility =
                            ((tbtn_all.IsChecked == false) && (tbtn_debug.IsChecked == false))
                            ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    }
            }

            // Follows the newest row only while the scroll toggle is on; the count check avoids
            // indexing an empty list.
            if ((tbtn_scroll.IsChecked == true) && (lv_log.Items.Count > 0))
            {
                lv_log.ScrollIntoView(lv_log.Items[lv_log.Items.Count - 1]);
            }
        }

        private void ConnectionLog_NewMessage(string _msg)
        {
            rtb_connection_log.AppendText(_msg);
            rtb_connection_log.AppendText(Environment.NewLine);
            rtb_connection_log.ScrollToEnd();
        }

        private void ConnectionManager_ConnectionAbilityChanged()
        {
            text_con_state.Text = App.getConnectionManager.getConnectionAbility.ToString();
        }

        #region Control methods

        private void mi_open_log_Click(object sender, RoutedEventArgs e)
        {
            Log.openLogFile();
        }

        private void mi_open_workdir_Click(object sender, RoutedEventArgs e)
        {
            Log.openWorkDirectory();
        }

        /// <summary>
        /// Keeps the all button exclusive: checking it unchecks the four type buttons, and clicking
        /// any type button unchecks it. Every existing row is then re-evaluated with the same rule
        /// as Log_NewMessage, so unchecking all with no type button checked hides every row.
        /// </summary>
        private void tbtn_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are told apart by their Name, so a renamed tbtn_all control would be handled
            // as a type button.
            if ((sender as ToggleButton).Name == "tbtn_all")
            {
                if (tbtn_all.IsChecked == true)
                {
                    tbtn_debug.IsChecked = false;
                    tbtn_to_server.IsChecked = false;
                    tbtn_from_server.IsChecked = false;
                    tbtn_exc.IsChecked = false;
                }
            }
            else
            {
                tbtn_all.IsChecked = false;
            }

            foreach (LogItemView view in entityList)
            {
                switch (view.model.type)
                {
                    case LogItemType.DEBUG:
                        {
                            view.Visibility =
                                ((tbtn_all.IsChecked == false) && (tbtn_debug.IsChecked == false))
                                ? Visibility.Collapsed : Visibility.Visible;
                            break;
                        }
                    case LogItemType.TO_SERVER:
                        {
                            view.Visibility =
                                ((tbtn_all.IsChecked == false) && (tbtn_to_server.IsChecked == false))
                                ? Visibility.Collapsed : Visibility.Visible;
                            break;
                        }
                    case LogItemType.FROM_SERVER:
                        {
                            view.Visibility =
                                ((tbtn_all.IsChecked == false) && (tbtn_from_server.IsChecked == false))
                                ? Visibility.Collapsed : Visibility.Visible;
                            break;
                        }
                    case LogItemType.EXCEPTION:
                        {
                            view.Visibility =
                                ((tbtn_all.IsChecked == false) && (tbtn_exc.IsChecked == false))
                                ? Visibility.Collapsed : Visibility.Visible;
                            break;
                        }
                }
            }
        }

        private void tbtn_scroll_Click(object sender, RoutedEventArgs e)
        {
            if ((tbtn_scroll.IsChecked == true) && (lv_log.Items.Count > 0))
            {
                lv_log.ScrollIntoView(lv_log.Items[lv_log.Items.Count - 1]);
            }
        }

        /// <summary>
        /// Guarded by the flag, so repeat calls do nothing. It gives the type buttons and counters
        /// the same brushes that LogItem.getBrush returns for each type, then recolours rows
        /// already in the list.
        /// </summary>
        private void colorize()
        {
            if (!isColorized)
            {
                isColorized = true;
                tbtn_exc.Foreground = Brushes.Red;
                sb_exc.Foreground = Brushes.Red;
                tbtn_to_server.Foreground = Brushes.SaddleBrown;
                sb_to_server.Foreground = Brushes.SaddleBrown;
                tbtn_from_server.Foreground = Brushes.Blue;
                sb_from_server.Foreground = Brushes.Blue;
                tbtn_debug.Foreground = Brushes.Orange;
                sb_debug.Foreground = Brushes.Orange;

                foreach (LogItemView view in entityList)
                {
                    view.Coloring();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Row wrapper around a LogItem: Event and Data feed the two columns, while TextColor and
    /// Visibility are dependency properties, so later changes from filtering or colouring reach the
    /// bound cells.
    /// </summary>
    public class LogItemView : UIElement
    {
        public readonly LogItem model;

        public string Event // View in column 1
        {
            get
            {
                // Unlike LogItem.ToString, the tag comes before the type and there are no labels.
                return string.Format("{0}\n{1}\n{2}", this.model.time, this.model.tag, this.model.type); // 20.06.2011 17:38:10
            }
        }

        public string Data // View in column 2
        {
            get { return model.text; }
        }

        public Brush TextColor
        {
            get { return (Brush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        #region Constructor

        public LogItemView(LogItem _model)
        {
            this.model = _model;
            // Rows start black; Coloring replaces this with the type's brush, which is null for a
            // type that getBrush does not map.
            TextColor = Brushes.Black;
        }

        #endregion

        public void Coloring()
        {
            TextColor = model.getBrush();
        }

        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(Brush), typeof(LogItemView));

        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(LogItemView));
    }
}
