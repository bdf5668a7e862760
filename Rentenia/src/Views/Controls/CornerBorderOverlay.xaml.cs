/*
 * Keeps four corner view models, exposed through Corners, placed at the control's four corners and
 * shown or hidden together. Their positions are recomputed on Loaded and on every render size
 * change. Each recomputation also re-applies the control's own IsVisible value to every corner, as
 * does any change to that value.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Rentenia.Models;

namespace Rentenia.Views.Controls;

public partial class CornerBorderOverlay : System.Windows.Controls.UserControl
{
    public System.Collections.ObjectModel.ObservableCollection<Rentenia.Models.CornerViewModel> Corners { get; } = new System.Collections.ObjectModel.ObservableCollection<Rentenia.Models.CornerViewModel>();

    /// <summary>
    /// Hides the read-only UIElement.IsVisible with a settable property whose change callback
    /// copies the value to every corner's IsVisible flag.
    /// </summary>
    public static new readonly System.Windows.DependencyProperty IsVisibleProperty = System.Windows.DependencyProperty.Register(
        "IsVisible", typeof(bool), typeof(Rentenia.Views.Controls.CornerBorderOverlay),
        new System.Windows.PropertyMetadata(false, OnIsVisibleChanged));

    public new bool IsVisible
    {
        get => (bool)GetValue(IsVisibleProperty);
        set => SetValue(IsVisibleProperty, value);
    }

    private static void OnIsVisibleChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (d is Rentenia.Views.Controls.CornerBorderOverlay ctrl)
        {
            ctrl.UpdateCornersVisibility();
        }
    }

    public CornerBorderOverlay()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        // Order matters: UpdateCorners treats indices 0 to 3 as top-left, top-right, bottom-left
        // and bottom-right.
        Corners.Add(new Rentenia.Models.CornerViewModel());
        Corners.Add(new Rentenia.Models.CornerViewModel());
        Corners.Add(new Rentenia.Models.CornerViewModel());
        Corners.Add(new Rentenia.Models.CornerViewModel());
    }

    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
        UpdateCorners();
    }

    /// <summary>
    /// Each corner gets a 50-pixel box offset plus three points whose middle point lies on that
    /// box's outer corner; a 400 by 300 control puts the bottom-right box at (350, 250), and a
    /// control smaller than 50 pixels gets negative offsets.
    /// </summary>
    private void UpdateCorners()
    {
        // Before layout the size is zero, so the corners stay unpositioned until Loaded or a size
        // change supplies a real size.
        if (ActualWidth <= 0 || ActualHeight <= 0) return;

        // 左上
        Corners[0].Update(0, 0,
            new System.Windows.Point(0, 50),
            new System.Windows.Point(0, 0),
            new System.Windows.Point(50, 0));
        // 右上
        Corners[1].Update(ActualWidth - 50, 0,
            new System.Windows.Point(0, 0),
            new System.Windows.Point(50, 0),
            new System.Windows.Point(50, 50));
        // 左下
        Corners[2].Update(0, ActualHeight - 50,
            new System.Windows.Point(0, 0),
            new System.Windows.Point(0, 50),
            new System.Windows.Point(50, 50));
        // 右下
        Corners[3].Update(ActualWidth - 50, ActualHeight - 50,
            new System.Windows.Point(0, 50),
            new System.Windows.Point(50, 50),
            new System.Windows.Point(50, 0));
        
        UpdateCornersVisibility();
    }

    private void UpdateCornersVisibility()
    {
        foreach (var c in Corners)
        {
            c.IsVisible = IsVisible;
        }
    }

    /// <summary>
    /// Keeps the corner boxes at the edges whenever the rendered size changes.
    /// </summary>
    protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        UpdateCorners();
    }
}
