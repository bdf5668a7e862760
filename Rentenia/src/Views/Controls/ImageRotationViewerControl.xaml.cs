/*
 * Code-behind for the bordered image viewer, the same input handling as the borderless one but
 * bound to ImageRotationViewerControlViewModel. Wheel and arrow/WS keys change the image. LeftCtrl
 * plus a mouse press starts a drag that maps pointer travel onto the view model's window width and
 * center modifiers. Mouse up or leaving the control clears the stored start point and ends the
 * drag.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WPFRectangle = System.Windows.Shapes.Rectangle;

namespace Rentenia.Views.Controls;

public partial class ImageRotationViewerControl
{
    private readonly ILogger _logger;
    /// <summary>
    /// Null when no drag is in progress; set only by a Ctrl press on a modifiable series.
    /// </summary>
    private Point? _initialMousePosition;
    /// <summary>
    /// Snapshot taken at press so each move sets an absolute offset from the press point.
    /// </summary>
    private double _initialWindowCenterModifier;
    private double _initialWindowWidthModifier;
    
    public ImageRotationViewerControl()
    {
        InitializeComponent();
        _logger = ActivatorUtilities.GetServiceOrCreateInstance<ILogger>(ServiceProviderFactory.ServiceProvider);
    }
    
    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // 拿到 ViewModel（DataContext）
        if (DataContext is not ImageRotationViewerControlViewModel vm)
        {
            return;
        }
        
        // Only a strictly negative delta steps back; zero counts as forward.
        if (e.Delta < 0)
        {
            vm.PrevImage();
        }
        else
        {
            vm.NextImage();
        }
        
        e.Handled = true; // 避免事件繼續冒泡導致 ScrollViewer 也動
    }

    private void DefaultWindowLevelButtonClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ImageRotationViewerControlViewModel viewModel)
        {
            return;
        }
        
        // Calls the view model method directly rather than going through a command.
        viewModel.SetDefaultWindowLevel();
    }

    private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // 用鍵盤的 LeftCtrl + LeftMouseButtonDown 來調整 WindowLevel
        if (Keyboard.IsKeyDown(Key.LeftCtrl) == false)
        {
            return;
        }
        
        if (DataContext is not ImageRotationViewerControlViewModel viewModel)
        {
            return;
        }
        
        if (viewModel.StructureImageSeries.WindowCenterModifiable == false)
        {
            return;
        }
        
        Cursor = Cursors.Cross;
        // Positions are taken relative to this control so they match the RenderSize used in
        // OnMouseMove.
        _initialMousePosition = e.GetPosition(this);
        _initialWindowCenterModifier = viewModel.WindowCenterModifier;
        _initialWindowWidthModifier = viewModel.WindowWidthModifier;
        
        _logger.LogInformation("Mouse Down, WindowCenterModifier = {wc}, WindowWidthModifier = {ww}", _initialWindowCenterModifier, _initialWindowWidthModifier);
    }
    
    private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        _initialMousePosition = null;
        Cursor = Cursors.Arrow;
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        // 拿到 ViewModel（DataContext）
        if (DataContext is not ImageRotationViewerControlViewModel viewModel)
        {
            return;
        }
        
        if (_initialMousePosition == null)
        {
            return;
        }

        // Horizontal travel is scaled by width and vertical by height; moving 50 px left on a 200
        // px wide control gives deltaX 0.25, lowering the width modifier by 0.25.
        Vector delta = _initialMousePosition.Value - e.GetPosition(this);
        var actualSize = RenderSize; // 獲取控件的實際大小
        
        var deltaX = delta.X / actualSize.Width;
        var deltaY = delta.Y / actualSize.Height;
        
        // Width subtracts deltaX and center adds deltaY, so right and up both increase their
        // value.
        viewModel.WindowWidthModifier = _initialWindowWidthModifier - deltaX;
        viewModel.WindowCenterModifier = _initialWindowCenterModifier + deltaY;
    }
    
    private void OnMouseLeave(object sender, MouseEventArgs e)
    {
        _initialMousePosition = null;
        Cursor = Cursors.Arrow;
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // 拿到 ViewModel（DataContext）
        if (DataContext is not ImageRotationViewerControlViewModel viewModel)
        {
            return;
        }
        
        // Unlisted keys change nothing, yet focus is still reclaimed below.
        if (e.Key is Key.Up or Key.W)
        {
            viewModel.NextImage();
        }
        else if (e.Key is Key.Down or Key.S)
        {
            viewModel.PrevImage();
        }
        
        // 本來是不需要 Focus(),
        // 但滑鼠游標如果不是在該區域,
        // 無法使用上述按鍵功能，因此需要Focus()
        Focus();
    }

    /// <summary>
    /// Skipped while a SettingsWindow exists so focus is not pulled from it.
    /// </summary>
    private void OnMouseEnter(object sender, MouseEventArgs e)
    {
        // 如果 SettingsWindow 開啟則不需要 Focus()
        if (Application.Current.Windows.OfType<SettingsWindow>().Any())
        {
            return;
        }
        
        // 奇觀~當滑鼠進入「檢視區」的時候,自動給焦點(不用點一下)
        Focus();
    }
}
