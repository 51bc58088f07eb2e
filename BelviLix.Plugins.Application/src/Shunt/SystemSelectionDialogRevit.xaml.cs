/*
 * Lets the user choose a heating supply system and a return system from two combo boxes and
 * exposes their IDs after OK. Both selections are required. Cancel closes the window without a
 * dialog result, and both IDs stay null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BelviLix.Plugins.Application.ViewModels;

namespace BelviLix.Plugins.Application.Shunt
{
    /// <summary>
    /// Interaction logic for SystemSelectionDialogRevit.xaml
    /// </summary>    
    public partial class SystemSelectionDialogRevit : Window
    {
        public string SupplySystemId { get; private set; }
        public string ReturnSystemId { get; private set; }

        public SystemSelectionDialogRevit(string applicationName, List<BelviLixProjectSystem> heatingSystemsSupply, List<BelviLixProjectSystem> heatingSystemsReturn)
        {
            InitializeComponent();

            Title = applicationName + " - System selection";

            HeatingSystemsSupplyCombo.ItemsSource = heatingSystemsSupply;
            HeatingSystemsReturnCombo.ItemsSource = heatingSystemsReturn;
        }

        private void BtnOKClick(object sender, RoutedEventArgs e)
        {
            // Both combos must have a selection; otherwise a message asks for them and the window
            // stays open.
            if (HeatingSystemsSupplyCombo.SelectedIndex >= 0 && HeatingSystemsReturnCombo.SelectedIndex >= 0)
            {
                var supply = HeatingSystemsSupplyCombo.SelectedItem as BelviLixProjectSystem;
                var ret = HeatingSystemsReturnCombo.SelectedItem as BelviLixProjectSystem;

                // The as-casts give null for items that are not BelviLixProjectSystem, which
                // leaves that ID null while the dialog still returns true.
                if (supply != null)
                {
                    SupplySystemId = supply.ID;
                }
                if (ret != null)
                {
                    ReturnSystemId = ret.ID;
                }

                // Setting DialogResult to true makes ShowDialog return true to the caller.
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show("Please the select the supply and return systems first.", "Systems for the primary circuit");
            }
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
