/*
 * An ICommand for AutoCAD ribbon buttons that enables a button only when its Name is non-empty
 * and, when run, sends the button's CommandParameter to the active document's command line. Any
 * other parameter type is disabled and ignored, and the empty CanExecuteChanged accessors mean
 * subscribers are never notified.
 */
using System;
using System.Windows.Input;
using RibbonButton = Autodesk.Windows.RibbonButton;

namespace BelviLix.Plugins.AutoCAD
{
    public class AutoCADCommandHandler : ICommand
    {
        public bool CanExecute(object parameter)
        {
            if (parameter is RibbonButton)
            {
                RibbonButton button = parameter as RibbonButton;
                return !string.IsNullOrEmpty(button.Name);
            }

            return false;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            Autodesk.AutoCAD.ApplicationServices.Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (parameter is RibbonButton)
            {
                RibbonButton button = parameter as RibbonButton;
                // The trailing space submits the command as Enter would; the flags activate the
                // document and turn off echo.
                document.SendStringToExecute(button.CommandParameter + " ", true, false, false);
            }
        }
    }
}
