using System.Collections.Generic;
using System.Linq;

namespace UIApplication.Views.Utils
{
    /// <summary>
    /// Items the keyboard navigator can focus, activate and unfocus.
    /// </summary>
    public interface Tabbable
    {
        // The focus function doesn't require and argument
        public void FocusObject();
        // The perform function doesn't require and argument
        public void PerformAction();
        // The unfocus function doesn't require and argument
        public void UnfocusObject();
    }

    /// <summary>
    /// Cycles keyboard focus through items in the order they were added, wrapping at both ends.
    /// </summary>
    public class KeyboardNavigator
    {
        private Tabbable? _UnfocusTarget;

        // Sets the unfocus target
        public KeyboardNavigator(Tabbable target)
        {
            // The target is focused on every step, between unfocusing the old item and focusing
            // the new one.
            _UnfocusTarget = target;
        }

        private int Index = 0;
        private List<Tabbable> Items = new List<Tabbable>();

        public void AddItem(Tabbable item)
        {
            Items.Add(item);
        }

        public void SetUnfocusTarget(Tabbable target)
        {
            _UnfocusTarget = target;
        }

        public void Next()
        {
            if (Items.Count == 0)
            {
                return;
            }

            // The current item is unfocused before the index moves, so only one item shows focus.
            Items[Index].UnfocusObject();
            _UnfocusTarget!.FocusObject();

            // Wraps past the last item back to the first.
            if (++Index >= Items.Count)
            {
                Index = 0;
            }

            Items[Index].FocusObject();
        }

        public void Previous()
        {
            if (Items.Count == 0)
            {
                return;
            }

            Items[Index].UnfocusObject();
            _UnfocusTarget!.FocusObject();

            // Wraps before the first item to the last.
            if (--Index < 0)
            {
                Index = Items.Count-1;
            }

            Items[Index].FocusObject();
        }

        /// <summary>
        /// Acts on the item at the current index even when Next or Previous have never been called;
        /// does nothing with no items.
        /// </summary>
        public void Action()
        {
            if (Items.Count == 0)
            {
                return;
            }

            Items[Index].PerformAction();
        }
    }
}
