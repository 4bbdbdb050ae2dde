using System.Windows.Controls;
using System;

namespace UIApplication.Views.Utils
{
    public partial class CustomButton : Button, Tabbable
    {
        /// <summary>
        /// Both actions start unset and are replaced, not combined, by each setter.
        /// </summary>
        Action _action = null;
        Action _UnfocusAction = null;

        public CustomButton()
        {
            InitializeComponent();
        }

        public void SetAction(Action action) { _action = action; }

        public void SetUnfocusAction(Action action) { _UnfocusAction = action; }

        public void FocusObject() { Focus(); }

        public void PerformAction()
        {
            // With no action set, or while the button is disabled (as Next is until the agreement
            // is ticked), triggering from keyboard navigation does nothing.
            if (_action == null || !IsEnabled)
                return;

            _action();
        }

        public void UnfocusObject()
        {
            // With no unfocus action set, leaving the button does nothing.
            if (_UnfocusAction == null)
                return;

            _UnfocusAction();
        }
    }
}
