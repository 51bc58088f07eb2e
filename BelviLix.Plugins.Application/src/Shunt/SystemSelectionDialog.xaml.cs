/*
 * Lets the user pick one heating system for the primary circuit. OK with a selection stores that
 * system's ID and ends ShowDialog with true. OK without a selection shows a prompt and keeps the
 * dialog open. Cancel closes it without a result, so SupplyAndReturnSystemId stays null.
 */
using System.Collections.Generic;
using System.Windows;

namespace BelviLix.Plugins.Application.Shunt
{
    public partial class SystemSelectionDialog : Window
    {
        public SystemSelectionDialog(string applicationName, List<BelviLixProjectSystem> heatingSystems)
        {
            InitializeComponent();
            Title = applicationName + " - System selection";
            BelviLixHeatingSystemsCombo.ItemsSource = heatingSystems;
        }

        public string SupplyAndReturnSystemId { get; private set; }

        private void BtnOKClick(object sender, RoutedEventArgs e)
        {
            if (BelviLixHeatingSystemsCombo.SelectedIndex >= 0)
            {
                // If the selected item is not a BelviLixProjectSystem, the ID stays null but the
                // dialog still reports success.
                if (BelviLixHeatingSystemsCombo.SelectedItem is BelviLixProjectSystem selectedSystem)
                {
                    SupplyAndReturnSystemId = selectedSystem.ID;
                }

                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Please the select BelviLix system first.", "System for primary circuit");
            }
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
