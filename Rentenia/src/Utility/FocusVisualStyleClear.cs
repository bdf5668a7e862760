/*
 * Removes the focus rectangle from every FrameworkElement in the application by clearing
 * FocusVisualStyle whenever an element gets focus.
 */
using System.Windows;

namespace Rentenia.Utility;

public class FocusVisualStyleClear
{
    /// <summary>
    /// The final true argument means the handler also runs for GotFocus events that are already
    /// marked handled.
    /// </summary>
    static FocusVisualStyleClear()
    {
        EventManager.RegisterClassHandler(typeof(FrameworkElement),
            UIElement.GotFocusEvent,
            new RoutedEventHandler(
                RemoveFocusVisualStyle),
            true);
    }

    /// <summary>
    /// Empty on purpose. Calling any static member makes the runtime run the static constructor
    /// first, and that is where the handler gets registered.
    /// </summary>
    public static void Init()
    {
    }

    private static void RemoveFocusVisualStyle(object sender, RoutedEventArgs e)
    {
        (sender as FrameworkElement).FocusVisualStyle = null;
    }
}
