/*
 * Builds the plugin's BricsCAD ribbon entries: a shared tab, a panel named after the manufacturer,
 * and either a single button or a split button holding one button per command. Existing tabs,
 * panels and buttons are found by title, id or command parameter and reused, so a repeated
 * CreateRibbonPanel call adds only what is missing. When the ribbon does not exist yet, a timer
 * polls every 200 ms and builds the panel once it appears. Ribbon Loaded events also trigger a
 * rebuild. Each created button runs its command through RibbonCommandHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Bricscad.ApplicationServices;
using Bricscad.Windows;
using Button = System.Windows.Controls.Button;

namespace BelviLix.Plugins.CAD.Ribbon
{
    public class RibbonApplication
    {
        /// <summary>
        /// Static, so it is shared by every instance; each start with no ribbon present overwrites
        /// it with a new timer.
        /// </summary>
        private static DispatcherTimer componentManagerTimer;

        private readonly string manufacturerName;
        private readonly List<RibbonCommandData> commandList;
        private readonly string splitButtonId;

        private const string PluginRibbonTabTitle = "BelviLix Connect";

        private RibbonPanel ribbonPanel;
        private RibbonSplitButton ribbonSplitButton;
        private RibbonButton ribbonButton;

        public RibbonApplication(string manufacturerName, List<RibbonCommandData> commandList, string splitButtonId = "")
        {
            this.manufacturerName = manufacturerName;
            this.commandList = commandList;
            // With no split button id given, the manufacturer name serves as both the split
            // button's Id and Text.
            this.splitButtonId = string.IsNullOrEmpty(splitButtonId) ? this.manufacturerName : splitButtonId;

            // A ribbon that is not there yet is waited for by CreateRibbonPanel's timer.
            if (ComponentManager.Ribbon != null) ComponentManager.Ribbon.Loaded += OnRibbonLoaded;
        }

        public void CreateRibbonPanel()
        {
            try
            {
                // Without a ribbon nothing can be built yet; the timer calls this method again
                // once the ribbon appears.
                if (ComponentManager.Ribbon == null)
                {
                    SetComponentManagerTimer();
                    return;
                }

                ribbonPanel = GetPluginRibbonPanel();

                var existingSplit = ribbonPanel.Source.Items.ToList().Exists(s => s.Text == splitButtonId);
                // The non-short-circuit | evaluates both sides. A split button is used for two or
                // more commands, or for a single command when a split item with this text is
                // already in the panel. With no commands and no such split button, nothing is
                // added.
                if (commandList.Count >= 2 | existingSplit)
                {
                    GetPluginRibbonSplitButton();
                    foreach (var commandData in commandList) AddButtonToRibbonSplitButton(commandData);
                }
                else if (commandList.Count == 1)
                {
                    GetPluginRibbonButton();
                    CreateAndAddButton();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        // BricsCAD ribbon not available yet, start monitoring timer
        private void SetComponentManagerTimer()
        {
            // Setting IsEnabled already starts the timer, and the Start call that follows keeps it
            // running.
            componentManagerTimer = new DispatcherTimer(DispatcherPriority.Normal)
            {
                Interval = TimeSpan.FromMilliseconds(200),
                IsEnabled = true
            };
            componentManagerTimer.Tick += OnComponentManagerTimer;
            componentManagerTimer.Start();
        }

        // Component Manager ready, create ribbon panel
        private void OnComponentManagerTimer(object sender, EventArgs e)
        {
            if (ComponentManager.Ribbon == null) return;
            // Stopped before building so the panel is created once rather than on every tick.
            componentManagerTimer.Stop();
            componentManagerTimer.IsEnabled = false;
            CreateRibbonPanel();
        }

        // Create or update the ribbon panel when the ribbon is loaded
        private void OnRibbonLoaded(object sender, EventArgs e)
        {
            CreateRibbonPanel();
        }

        private RibbonPanel GetPluginRibbonPanel()
        {
            RibbonControl ribbon = ComponentManager.Ribbon;
            RibbonTab tab = ribbon.ActiveTab;

            // Used only when no tab with this title exists; otherwise the matching tab found below
            // replaces it.
            var newRibbonTab = new RibbonTab() { Name = PluginRibbonTabTitle, Title = PluginRibbonTabTitle, Id = PluginRibbonTabTitle };
            bool existingTab = false;

            foreach (RibbonTab item in ribbon.Tabs)
            {
                if (item.Title != PluginRibbonTabTitle)
                {
                    continue;
                }
                newRibbonTab = item;
                existingTab = true;
                break;
            }
            
            if(!existingTab) ribbon.Tabs.Add(newRibbonTab);

            // The plugin tab is made active while its panel is found or added. The tab that was
            // active before is restored afterwards, so the user's current tab stays selected.
            newRibbonTab.IsActive = true;

            var newPanelSource = new RibbonPanelSource() { Title = manufacturerName };
            var newRibbonPanel = new RibbonPanel() { Source = newPanelSource };
            bool panelExists = false;

            foreach (RibbonPanel panel in newRibbonTab.Panels)
            {
                if (panel.Source.Title != manufacturerName)
                {
                    continue;
                }
                newRibbonPanel = panel;
                panelExists = true;
                break;
            }
            
            // Panels are matched by source title, so two instances with the same manufacturer name
            // share one panel.
            if(!panelExists) newRibbonTab.Panels.Add(newRibbonPanel);
            newRibbonPanel.IsVisible = true;

            ribbon.ActiveTab = tab;

            return newRibbonPanel;
        }

        private void GetPluginRibbonButton()
        {
            // Reset so that a button from an earlier call is not reused when the panel no longer
            // contains a match.
            ribbonButton = null;

            foreach (var item in ribbonPanel.Source.Items)
            {
                if (!(item is RibbonButton existingButton))
                {
                    continue;
                }

                // This calls Equals on CommandParameter, which throws if an existing button has a
                // null parameter. It compares against ExecCommand, which new buttons store as their
                // parameter.
                if(!existingButton.CommandParameter.Equals(commandList.First()?.ExecCommand))
                {
                    continue;
                }
               
                ribbonButton = existingButton;
                break;
            }
        }

        private void CreateAndAddButton()
        {
            // GetPluginRibbonButton keeps only a button whose parameter equals ExecCommand, so in
            // practice a new button is added only when no match was found. It is inserted at index
            // 0, so it comes before any existing items.
            if (ribbonButton == null || (!string.IsNullOrEmpty(commandList.First()?.ExecCommand) && ribbonButton.CommandParameter is string commandParameter && commandList.First()?.ExecCommand != commandParameter))
            {
                ribbonButton = CreateNewButton(commandList.First());
                ribbonPanel.Source.Items.Insert(0, ribbonButton);
            }
        }

        private void GetPluginRibbonSplitButton()
        {
            var newSplitButton = new RibbonSplitButton { Id = splitButtonId, Text = splitButtonId, ButtonStyle = RibbonButtonStyle.SplitButtonMain, Behavior = RibbonSplitButtonBehavior.LargeButtonPressed };

            foreach (var item in ribbonPanel.Source.Items)
            {
                if (!(item is RibbonSplitButton splitButton) || string.IsNullOrEmpty(item.Id) || !item.Id.Equals(newSplitButton.Id))
                {
                    continue;
                }
                ribbonSplitButton = splitButton;
                return;
            }
            
            // A trailing panel break is removed before the split button is appended, so the split
            // button takes its place at the end.
            if (ribbonPanel.Source.Items != null && ribbonPanel.Source.Items.Any() && ribbonPanel.Source.Items.Last() is RibbonPanelBreak) ribbonPanel.Source.Items.Remove(ribbonPanel.Source.Items.Last());
            ribbonPanel.Source.Items.Add(newSplitButton);

            ribbonSplitButton = newSplitButton;
        }

        private void AddButtonToRibbonSplitButton(RibbonCommandData commandData)
        {
            // The button is built before the search and dropped when a match already exists.
            RibbonButton newButton = CreateNewButton(commandData);

            bool buttonExists = false;
            foreach (var item in ribbonSplitButton.Items)
            {
                // Existing child buttons are matched by command parameter against ExecCommand,
                // which new buttons store.
                if (!(item is RibbonButton button) || !(button.CommandParameter is string commandParameter) || !commandParameter.Equals(commandData.ExecCommand))
                {
                    continue;
                }
                buttonExists = true;
                break;
            }
            // Adding only unmatched commands keeps repeated rebuilds from duplicating child
            // buttons.
            if (!buttonExists) ribbonSplitButton.Items.Add(newButton);
        }

        private void EnableButtonTooltip(RibbonCommandData commandData, ref RibbonButton button)
        {
            button.ToolTip = commandData.ShortTooltip;
        }

        private RibbonButton CreateNewButton(RibbonCommandData commandData)
        {
            // ExecCommand is stored as the button's CommandParameter; the lookup methods match on
            // it and RibbonCommandHandler sends it to the command line.
            var button = new RibbonButton { CommandParameter = commandData.ExecCommand, Text = commandData.CommandName, LargeImage = commandData.LargeImage, Image = commandData.SmallImage, ButtonStyle = commandData.ButtonStyle, CommandHandler = new RibbonCommandHandler() };
            EnableButtonTooltip(commandData, ref button);
            return button;
        }
    }
}
