/*
 * A dialog window for entering or editing an organization's name, INN, INS and PFR values. Save
 * runs CheckTextBox, which rebuilds one error list per field, shows or hides each field's error
 * element and red label, and writes the joined messages into dependency properties. Only when all
 * four lists are empty does Save build a new Database.Organization in resultOrg and close with
 * DialogResult true. Input filters limit typed characters, and leaving the INS box copies its
 * first seven characters into the PFR box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;


namespace CheckReportClient.Windows
{
    public partial class AddOrgWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public AddOrgWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Prefills the four boxes from an existing organization; resultOrg stays null until Save
        /// succeeds, so the passed object itself is never changed.
        /// </summary>
        public AddOrgWindow(Database.Organization org)
        {
            InitializeComponent();
            tboxName.Text = org.FULLNAME;
            tboxINN.Text = org.INN;
            tboxINS.Text = org.INS;
            tboxPFR.Text = org.PFR;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Database.Organization resultOrg;
        
        /// <summary>
        /// Each field's error text is kept in a dependency property, so SetValue in the wrapper
        /// properties below updates anything bound to it without raising PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ErrorNameDep = DependencyProperty.Register("ErrorNameString", typeof(string), typeof(Window));
        public static readonly DependencyProperty ErrorINNDep = DependencyProperty.Register("ErrorINNString", typeof(string), typeof(Window));
        public static readonly DependencyProperty ErrorINSDep = DependencyProperty.Register("ErrorINSString", typeof(string), typeof(Window));
        public static readonly DependencyProperty ErrorPFRDep = DependencyProperty.Register("ErrorPFRString", typeof(string), typeof(Window));

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // Saving happens only when every field passes validation; otherwise the window stays
            // open with the errors shown.
            if (CheckTextBox() == true)
            {
                try 
                {
                    Database.Organization org = new Database.Organization();
                    // Only the name is trimmed; the other three fields are stored exactly as
                    // typed.
                    org.FULLNAME = tboxName.Text.Trim();
                    org.INN = tboxINN.Text;
                    org.INS = tboxINS.Text;
                    org.PFR = tboxPFR.Text;
                    // resultOrg is assigned before DialogResult so it is already set when
                    // ShowDialog returns true and the window closes.
                    resultOrg = org;
                    DialogResult = true;
                    Close();
                }
                catch
                {
                    // Shown if any statement in the try block throws; resultOrg may already be set
                    // at that point.
                    MessageBox.Show("Не удалось добавить организацию в базу данных", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Runs every check before returning, so all problems across all fields are reported at
        /// once rather than stopping at the first; returns true only when all four lists stay
        /// empty.
        /// </summary>
        private bool CheckTextBox()
        {
            bool b = true;
            // Fresh lists on each call stop errors from an earlier attempt from carrying over.
            ListErrorName = new List<string>();
            if (tboxName.Text == "")
                ListErrorName.Add("Поле \"Название организации\" не должно быть пустым");
            ListErrorINN = new List<string>();
            if (tboxINN.Text == "")
                ListErrorINN.Add("Поле ИНН не должно быть пустым");
            if (tboxINN.Text.Contains(" "))
                ListErrorINN.Add("Поле ИНН не должно содержать пробелы");
            if (tboxINN.Text.Count() > 11)
                ListErrorINN.Add("ИНН не должен превышать 11 символов");
            ListErrorINS = new List<string>();
            // Split on an empty string gives one empty element, so an empty INS gets both the
            // "empty" and the format message; "123-456-78901" gives three parts but the last has
            // five characters, so only the registration-number message is added.
            string[] INS = tboxINS.Text.Split('-');
            if (tboxINS.Text.Contains(" "))
                ListErrorINS.Add("Поле ИНC не должно содержать пробелы");
            if (tboxINS.Text == "")
                ListErrorINS.Add("Поле ИНС не должно быть пустым");
            if (INS.Count() != 3)
                ListErrorINS.Add("ИНС должен выглядеть в формате ХХХ-ХХХ-ХХХХХХ");
            else
            {
                if (INS[0].Count() != 3)
                    ListErrorINS.Add("Код региона ИНС должен содержать 3 символа");
                if (INS[1].Count() != 3)
                    ListErrorINS.Add("Код района ИНС должен содержать 3 символа");
                if (INS[2].Count() != 6)
                    ListErrorINS.Add("Регистрационный номер организации должен содержать 6 символов");
            }
            ListErrorPFR = new List<string>();
            // "123-456" splits into two three-character parts and passes; "123456" gives one part
            // and fails the format check.
            string[] PFR = tboxPFR.Text.Split('-');
            if (tboxPFR.Text == "")
                ListErrorPFR.Add("Поле Код отдела ПФР не должно быть пустым");
            if (tboxPFR.Text.Contains(" "))
                ListErrorPFR.Add("Поле Код отдела ПФР не должно содержать пробелы");
            if (PFR.Count() != 2)
                ListErrorPFR.Add("Код отдела ПФР должен выглядеть в формате ХХХ-ХХХ");
            else
            {
                if (PFR[0].Count() != 3)
                    ListErrorPFR.Add("Код региона ПФР должен содержать 3 символа");
                if (PFR[1].Count() != 3)
                    ListErrorPFR.Add("Код района ПФР должен содержать 3 символа");
            }
            // On success a field's error element is only hidden; its error string keeps the
            // previous text.
            if (ListErrorName.Count > 0)
            {
                errorName.Visibility = Visibility.Visible;
                tblockName.Foreground = Brushes.Red;
                // Several messages for one field are joined with newlines, one per line.
                ErrorNameString = String.Join("\n", ListErrorName);
                b = false;
            }
            else 
            { 
                errorName.Visibility = Visibility.Hidden;
                tblockName.Foreground = Brushes.Black;
            }
            if (ListErrorINN.Count > 0)
            {
                errorINN.Visibility = Visibility.Visible;
                tblockINN.Foreground = Brushes.Red;
                ErrorINNString = String.Join("\n", ListErrorINN);
                b = false;
            }
            else 
            {
                errorINN.Visibility = Visibility.Hidden;
                tblockINN.Foreground = Brushes.Black;
            }
            if (ListErrorINS.Count > 0)
            {
                errorINS.Visibility = Visibility.Visible;
                tblockINS.Foreground = Brushes.Red;
                ErrorINSString = String.Join("\n", ListErrorINS);
                b = false;
            }
            else 
            { 
                errorINS.Visibility = Visibility.Hidden;
                tblockINS.Foreground = Brushes.Black;
            }
            if (ListErrorPFR.Count > 0)
            {
                errorPFR.Visibility = Visibility.Visible;
                tblockPFR.Foreground = Brushes.Red;
                ErrorPFRString = String.Join("\n", ListErrorPFR);
                b = false;
            }
            else 
            { 
                errorPFR.Visibility = Visibility.Hidden;
                tblockPFR.Foreground = Brushes.Black;
            }
            return b;
        }

        public List<string> ListErrorName { get; set; }

        public List<string> ListErrorINN { get; set; }

        public List<string> ListErrorINS { get; set; }

        public List<string> ListErrorPFR { get; set; }

        public string ErrorNameString
        {
            get { return (string)GetValue(ErrorNameDep); }
            set { SetValue(ErrorNameDep, value); }
        }

        public string ErrorINNString
        {
            get { return (string)GetValue(ErrorINNDep); }
            set { SetValue(ErrorINNDep, value); }
        }
        public string ErrorINSString
        {
            get { return (string)GetValue(ErrorINSDep); }
            set { SetValue(ErrorINSDep, value); }
        }
        public string ErrorPFRString
        {
            get { return (string)GetValue(ErrorPFRDep); }
            set { SetValue(ErrorPFRDep, value); }
        }
        /// <summary>
        /// A false DialogResult tells the caller not to read resultOrg.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void tboxINN_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text, so for a single typed character only
            // digits reach the INN box.
            e.Handled = "0123456789".IndexOf(e.Text) < 0;
        }

        private void tboxINS_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same filter as INN, with the dash added because INS parts are separated by dashes.
            e.Handled = "0123456789-".IndexOf(e.Text) < 0;
        }

        private void tboxINS_LostFocus(object sender, RoutedEventArgs e)
        {
            // The first seven characters of a well-formed INS, for example "123-456" from
            // "123-456-789012", already have the XXX-XXX shape the PFR check expects, so they
            // replace whatever the PFR box held.
            if ((sender as TextBox).Text.Count() >= 7) 
                tboxPFR.Text = tboxINS.Text.Substring(0, 7);
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // Shown modelessly with this window passed in, so both windows stay usable together.
            HelpWindow helpWind = new HelpWindow(this);
            helpWind.Show();
        }
    }
}
