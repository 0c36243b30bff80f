/*
 * Lets the user pick, add, edit or delete an organization stored through ReportContext, then puts
 * the chosen one in Settings.CurrentOrganization and closes. The list is loaded from the database
 * in the constructor and reloaded after each add, edit or delete, with OnPropertyChanged raised so
 * bound controls refresh. Actions that need a selection show an error text block instead when
 * nothing is selected, and a five-second timer hides it again. On closing, the dialog result is
 * true only when Settings.CurrentOrganization is set.
 */
using CheckReportClient.Classes;
using CheckReportClient.Database;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CheckReportClient.Windows
{
    /// <summary>
    /// Логика взаимодействия для OrgWindow.xaml
    /// </summary>
    public partial class OrgWindow : Window, INotifyPropertyChanged
    {
        protected void OnPropertyChanged(string propertyName)
        {
            // The event is null until something subscribes, so the check avoids invoking an empty
            // delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private List<Organization> organizations;
        /// <summary>
        /// The setter does not raise PropertyChanged, so every assignment is followed by an
        /// explicit OnPropertyChanged call.
        /// </summary>
        public List<Organization> Organizations { get { return organizations; } set { organizations = value; } }
        DispatcherTimer timer = new DispatcherTimer();
        
        public OrgWindow()
        {
            InitializeComponent();
            // The timer is only configured here; it is started each time the error text is shown.
            timer.Interval = TimeSpan.FromSeconds(5);
            timer.Tick += timer_Tick;
            using (var context = new ReportContext())
            {
                // ToList runs the query before the context is disposed, so the list holds entities
                // no longer tracked by any context.
                Organizations = context.Organizations.ToList();                                
            }
            OnPropertyChanged("Organizations");
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            tblockError.Visibility = Visibility.Hidden;
            // Stopping makes the tick fire once per error display instead of repeating every five
            // seconds.
            timer.Stop();
        }

        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            if (lboxOrg.SelectedIndex == -1)
            {
                tblockError.Visibility = Visibility.Visible;
                timer.Start();
                return;
            }
            else
            {
                // Close triggers orgWindow_Closing, which reads this value to set the dialog
                // result.
                Settings.CurrentOrganization = lboxOrg.SelectedValue as Organization;
                Close();
            }
        }

        private void addOrgButton_Click(object sender, RoutedEventArgs e)
        {
            AddOrgWindow addWin = new AddOrgWindow();
            if (addWin.ShowDialog() == true)
            {
                using (var context = new ReportContext())
                {
                    Organization org = addWin.resultOrg;
                    context.Organizations.Add(org);
                    context.SaveChanges();
                    // Reloading after SaveChanges makes the new row appear with its
                    // database-assigned ID.
                    Organizations = context.Organizations.ToList();
                    OnPropertyChanged("Organizations");
                }
            }
        }

        private void modifyOrgButton_Click(object sender, RoutedEventArgs e)
        {
            if (lboxOrg.SelectedIndex == -1)
            {
                tblockError.Visibility = Visibility.Visible;
                timer.Start();
                return;
            }
            Organization org = lboxOrg.SelectedValue as Organization;
            AddOrgWindow addWin = new AddOrgWindow(org);
            if (addWin.ShowDialog() == true)
            {
                using (var context = new ReportContext())
                {
                    Organization newOrg = addWin.resultOrg;
                    // Each First call queries for the same ID, but the context returns the entity
                    // it already tracks, so all four fields land on one object that SaveChanges
                    // writes back.
                    context.Organizations.First(x => x.ID == org.ID).INN = newOrg.INN;
                    context.Organizations.First(x => x.ID == org.ID).INS = newOrg.INS;
                    context.Organizations.First(x => x.ID == org.ID).FULLNAME = newOrg.FULLNAME;
                    context.Organizations.First(x => x.ID == org.ID).PFR = newOrg.PFR;
                    context.SaveChanges();
                    Organizations = context.Organizations.ToList();
                    OnPropertyChanged("Organizations");
                }
            }
        }
        private void orgWindow_Closing(object sender, CancelEventArgs e)
        {
            // This runs for every close, including the window's own close button, so closing
            // without choosing yields false.
            if (Settings.CurrentOrganization == null)
            {
                DialogResult = false;
            }
            else
                DialogResult = true;
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lboxOrg.SelectedIndex == -1)
            {
                tblockError.Visibility = Visibility.Visible;
                timer.Start();
                return;
            }
            else
            {
                Organization org = lboxOrg.SelectedItem as Organization;
                
                if (System.Windows.MessageBox.Show("Вы точно хотите удалить организацию " + org.FULLNAME + " из базы данных?", "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    using (var context = new ReportContext())
                    {                        
                        // The org came from a disposed context; setting its state to Deleted
                        // attaches it here and deletes it by key without loading it first.
                        context.Entry(org).State = System.Data.Entity.EntityState.Deleted;
                        context.SaveChanges();
                        Organizations = context.Organizations.ToList();
                        OnPropertyChanged("Organizations");
                    }
                }
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpWindow helpWin = new HelpWindow(this);
            // Show is non-modal, so this window stays usable while help is open.
            helpWin.Show();
        }
    }
}
