/*
 * Attached properties that limit a TextBox to non-negative whole numbers. Setting AllowOnlyInteger
 * to true hooks five filters. Key presses are restricted to digits, navigation keys and the Ctrl
 * editing shortcuts. Typed text and pasted text must still parse as a non-negative long. Text that
 * becomes invalid by other means, such as a binding, is stripped down to its digits. On losing
 * focus, empty or invalid text is replaced with DefaultValue, which is 1500 unless set.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rentenia.Utility;

public static class TextBoxIntegerBehavior
{
    public static readonly DependencyProperty DefaultValueProperty =
        DependencyProperty.RegisterAttached(
            "DefaultValue",
            typeof(int),
            typeof(TextBoxIntegerBehavior),
            new PropertyMetadata(1500));

    public static readonly DependencyProperty AllowOnlyIntegerProperty =
        DependencyProperty.RegisterAttached(
            "AllowOnlyInteger",
            typeof(bool),
            typeof(TextBoxIntegerBehavior),
            new PropertyMetadata(false, OnAllowOnlyPositiveIntegerChanged));

    public static int GetDefaultValue(TextBox textBox)
    {
        return (int)textBox.GetValue(DefaultValueProperty);
    }

    public static void SetDefaultValue(TextBox textBox, int value)
    {
        textBox.SetValue(DefaultValueProperty, value);
    }

    public static bool GetAllowOnlyInteger(TextBox textBox)
    {
        return (bool)textBox.GetValue(AllowOnlyIntegerProperty);
    }

    public static void SetAllowOnlyInteger(TextBox textBox, bool value)
    {
        textBox.SetValue(AllowOnlyIntegerProperty, value);
    }

    /// <summary>
    /// Every handler is removed first, so setting the property to true never attaches duplicates
    /// and setting it to false leaves the box unfiltered.
    /// </summary>
    private static void OnAllowOnlyPositiveIntegerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox textBox)
            return;

        textBox.PreviewTextInput -= TextBox_PreviewTextInput;
        textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
        textBox.TextChanged -= TextBox_TextChanged;
        textBox.LostFocus -= TextBox_LostFocus;
        DataObject.RemovePastingHandler(textBox, OnPaste);

        if ((bool)e.NewValue)
        {
            textBox.PreviewTextInput += TextBox_PreviewTextInput;
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            textBox.TextChanged += TextBox_TextChanged;
            textBox.LostFocus += TextBox_LostFocus;
            DataObject.AddPastingHandler(textBox, OnPaste);
        }
    }

    /// <summary>
    /// Builds the text as it would look after the input replaces the current selection. Example:
    /// with "12", the caret at 1 and "!" typed (Shift+1 passes the key filter), the candidate is
    /// "1!2". That fails to parse, so the input is cancelled.
    /// </summary>
    private static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox == null) return;

        string currentText = textBox.Text.Substring(0, textBox.SelectionStart);
        string newText = e.Text;
        string remainingText = textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);

        if (!IsValidPositiveInteger(currentText + newText + remainingText))
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Any key not listed is marked handled and never reaches the box. This includes Space, minus
    /// and letters without Ctrl. Digit keys are not checked for modifiers here, so the text check
    /// above catches shifted symbols.
    /// </summary>
    private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Back:
            case Key.Tab:
            case Key.Enter:
            case Key.PageUp:
            case Key.PageDown:
            case Key.End:
            case Key.Home:
            case Key.Left:
            case Key.Up:
            case Key.Right:
            case Key.Down:
            case Key.Delete:
            case Key.D0:
            case Key.D1:
            case Key.D2:
            case Key.D3:
            case Key.D4:
            case Key.D5:
            case Key.D6:
            case Key.D7:
            case Key.D8:
            case Key.D9:
            case Key.NumPad0:
            case Key.NumPad1:
            case Key.NumPad2:
            case Key.NumPad3:
            case Key.NumPad4:
            case Key.NumPad5:
            case Key.NumPad6:
            case Key.NumPad7:
            case Key.NumPad8:
            case Key.NumPad9:
                return;
            case Key.A:
            case Key.C:
            case Key.V:
            case Key.X:
            case Key.Y:
            case Key.Z:
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    return;
                }

                break;
        }

        e.Handled = true;
    }

    /// <summary>
    /// Only acts on text that is non-empty and invalid. That happens when text arrives without
    /// going through the input filters, for example from a binding or code. Example: "0a07" becomes
    /// "7", and "00x" becomes "0". The caret is clamped to the new length. Setting Text raises this
    /// event again, but the cleaned text is then valid, so nothing loops.
    /// </summary>
    private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        if (string.IsNullOrEmpty(textBox.Text))
            return;

        if (IsValidPositiveInteger(textBox.Text))
            return;

        var caretIndex = textBox.CaretIndex;
        var cleaned = CleanAndNormalize(textBox.Text);

        if (textBox.Text != cleaned)
        {
            textBox.Text = cleaned;
            textBox.CaretIndex = Math.Min(caretIndex, cleaned.Length);
        }
    }

    /// <summary>
    /// Example: a cleared box shows "1500" after losing focus when DefaultValue is not set. A run
    /// of digits too large for a long cannot be changed by cleaning, so it also falls back to the
    /// default here.
    /// </summary>
    private static void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        if (string.IsNullOrEmpty(textBox.Text) || !IsValidPositiveInteger(textBox.Text))
        {
            textBox.Text = GetDefaultValue(textBox).ToString();
        }
    }

    /// <summary>
    /// Only the pasted string is checked, not the text that results after merging it into the box.
    /// A merged result that is too large is therefore handled later by the TextChanged and
    /// LostFocus handlers.
    /// </summary>
    private static void OnPaste(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string pasteText = e.DataObject.GetData(typeof(string)) as string;
            if (pasteText != null && IsValidPositiveInteger(pasteText))
            {
                return; // 允许粘贴
            }
        }

        e.CancelCommand(); // 如果不符合条件，取消粘贴操作
    }

    /// <summary>
    /// Empty counts as valid so the user can clear the box while editing. NumberStyles.Integer also
    /// accepts surrounding whitespace and a sign, so " 5", "+5" and "-0" pass. "007" passes as well
    /// and is kept with its leading zeros.
    /// </summary>
    private static bool IsValidPositiveInteger(string text)
    {
        if (string.IsNullOrEmpty(text)) return true;
        return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) &&
               value >= 0;
    }

    /// <summary>
    /// Keeps only digit characters and trims leading zeros, with "0" as the result when nothing is
    /// left.
    /// </summary>
    private static string CleanAndNormalize(string input)
    {
        var digits = new string(input.Where(char.IsDigit).ToArray());
        string normalized = digits.TrimStart('0');
        return string.IsNullOrEmpty(normalized) ? "0" : normalized;
    }
}
