/*
 * Runs a ribbon button's command by sending its CommandParameter text to the active document's
 * command line. The command can run only when it receives a RibbonButton with a non-empty string
 * parameter.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Bricscad.ApplicationServices;
using Bricscad.Windows;

namespace BelviLix.Plugins.CAD.Ribbon
{
    public class RibbonCommandHandler : ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool Echo { get; set; }

        public bool CanExecute(object parameter)
        {
            if (!(parameter is RibbonButton button)) return false;
            if (!(button.CommandParameter is string commandName)) return false;
            return !string.IsNullOrEmpty(commandName);
        }

        public void Execute(object parameter)
        {
            if (!(parameter is RibbonButton button)) return;
            // The trailing space ends the command string the way a typed space does. Arguments:
            // activate true, don't wrap up an inactive document, echo as set by Echo.
            Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.SendStringToExecute($"{button.CommandParameter} ", true, false, Echo);
        }
    }
}
