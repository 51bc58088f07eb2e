/*
 * Collects a secondary supply system, an optional secondary return system and a new user code for
 * copying a shunt. The constructor preselects each combo box by matching the given system names
 * against each system's ToString text and fills the read-only labels with the current values. It
 * also collapses the return controls when no return systems are given. OK copies the chosen IDs
 * and code into the Selected properties and sets DialogResult to true, while Cancel sets it to
 * false, so the properties only hold choices after a true result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelviLix.Plugins.Application.Shunt
{
    public partial class CopyShuntDialog
    {
        /// <summary>
        /// These fields back the Selected properties and stay null until OK is accepted; the return
        /// ID also stays null when no return system is selected.
        /// </summary>
        private string secSupCircuitSystemId;
        private string secRetCircuitSystemId;
        private string userCode;
        /// <summary>
        /// True when systems2 is null or empty; both HiddenRowHeight and the collapsing of the
        /// return controls read it.
        /// </summary>
        private readonly bool isHiddenRow;

        public CopyShuntDialog(string applicationName, string system1Name, string system2Name, IEnumerable<BelviLixProjectSystem> systems1, IReadOnlyCollection<BelviLixProjectSystem> systems2, string userCode, string newUserCode)
        {
            isHiddenRow = systems2 == null || systems2.Count == 0;
            InitializeComponent();
            // If no system's ToString text equals system1Name, the index stays 0 and the first
            // system is preselected; for example, with systems A, B and C and system1Name "B", the
            // index is 1.
            var selectedSec1Indx = 0;
            var systemList1 = systems1.ToList();
            for (int i = 0; i < systemList1.Count; i++)
            {
                if (system1Name == systemList1[i].ToString())
                {
                    selectedSec1Indx = i;
                    break;
                }
            }

            var selectedSec2Indx = 0;
            var systemList2 = systems2?.ToList();
            // When systems2 is null, systemList2?.Count is null and the comparison is false, so
            // the loop is skipped and the index stays 0.
            for (int i = 0; i < systemList2?.Count; i++)
            {
                if (system2Name == systemList2[i].ToString())
                {
                    selectedSec2Indx = i;
                    break;
                }
            }

            this.Title = $"{applicationName} - Copy shunt";

            ComboBoxSecSystemSupply.ItemsSource = systems1;
            ComboBoxSecSystemReturn.ItemsSource = systems2;

            ComboBoxSecSystemSupply.SelectedIndex = selectedSec1Indx;
            ComboBoxSecSystemReturn.SelectedIndex = selectedSec2Indx;

            ValueSelectedUserCode.Content = string.Empty;
            ValueSelectedSupply.Content = string.Empty;
            ValueSelectedReturn.Content = string.Empty;
            TextBoxUserCode.Text = string.Empty;

            // The userCode parameter shadows the field of the same name, so this only fills the
            // label; SelectedUserCode stays null until OK.
            if (!string.IsNullOrEmpty(userCode))
            {
                ValueSelectedUserCode.Content = userCode;
            }

            if (!string.IsNullOrEmpty(system1Name))
            {
                ValueSelectedSupply.Content = system1Name;
            }

            if (!string.IsNullOrEmpty(system2Name))
            {
                ValueSelectedReturn.Content = system2Name;
            }

            if (!string.IsNullOrEmpty(newUserCode))
            {
                TextBoxUserCode.Text = newUserCode;
            }

            if (isHiddenRow)
            {
                // With only one system to show, the window is made 50 units shorter, the return
                // controls are collapsed, and both supply labels read "Secondary system".
                this.Height = this.Height - 50;
                this.LabelSelectedReturn.Visibility = Visibility.Collapsed;
                this.ValueSelectedReturn.Visibility = Visibility.Collapsed;
                this.LabelSelectedSupply.Content = "Secondary system";
                this.ComboBoxSecSystemReturn.Visibility = Visibility.Collapsed;
                this.LabelSecSystemReturn.Visibility = Visibility.Collapsed;
                this.LabelSecSystemSupply.Content = "Secondary system";
            }
        }

        public System.Windows.GridLength HiddenRowHeight
        {
            get
            {
                if (isHiddenRow)
                {
                    // A zero height hides the row when there is no return system; otherwise the
                    // row takes a star share of the remaining space.
                    return new GridLength(0);
                }
                else
                {
                    return new GridLength(1, GridUnitType.Star);
                }
            }
        }

        public string SelectedSecSupCircuitSystemId
        {
            get { return secSupCircuitSystemId; }
            private set { secSupCircuitSystemId = value; }
        }

        public string SelectedSecRetCircuitSystemId
        {
            get { return secRetCircuitSystemId; }
            private set { secRetCircuitSystemId = value; }
        }

        public string SelectedUserCode
        {
            get { return userCode; }
            private set { userCode = value; }
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // Without a selected supply system and a typed user code, OK does nothing and the
            // dialog stays open.
            if (ComboBoxSecSystemSupply.SelectedIndex >= 0 && !string.IsNullOrEmpty(TextBoxUserCode.Text))
            {
                var secCfg = ComboBoxSecSystemSupply.SelectedItem as BelviLixProjectSystem;
                if (secCfg != null)
                {
                    SelectedSecSupCircuitSystemId = secCfg.ID;
                }

                var secReturn = ComboBoxSecSystemReturn.SelectedItem as BelviLixProjectSystem;
                if (secReturn != null)
                {
                    SelectedSecRetCircuitSystemId = secReturn.ID;
                }

                SelectedUserCode = TextBoxUserCode.Text;
                this.DialogResult = true;
              Close();
            }
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }  
    }
}
