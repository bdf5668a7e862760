/*
 * Holds observable layout values for a corner: a Left and Top position and three points named
 * StartPoint, CornerPoint1 and CornerPoint2. Each setter goes through SetProperty, so
 * PropertyChanged is raised only when the new value differs from the stored one.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Rentenia.Models;

public class CornerViewModel : ObservableObject
{
    private double _left;

    public double Left
    {
        get => _left;
        set => SetProperty(ref _left, value);
    }

    private double _top;

    public double Top
    {
        get => _top;
        set => SetProperty(ref _top, value);
    }

    private Point _startPoint;

    public Point StartPoint
    {
        get => _startPoint;
        set => SetProperty(ref _startPoint, value);
    }

    private Point _cornerPoint1;

    public Point CornerPoint1
    {
        get => _cornerPoint1;
        set => SetProperty(ref _cornerPoint1, value);
    }

    private Point _cornerPoint2;

    public Point CornerPoint2
    {
        get => _cornerPoint2;
        set => SetProperty(ref _cornerPoint2, value);
    }

    private bool _isVisible;

    public bool IsVisible
    {
        get => _isVisible;
        set => SetProperty(ref _isVisible, value);
    }

    /// <summary>
    /// Assigns all five values in a fixed order: Left, Top, StartPoint, CornerPoint1, CornerPoint2.
    /// Each value that actually changes raises its own notification in that order, so a bound view
    /// may see a new position together with old points in between.
    /// </summary>
    public void Update(double left, double top, Point start, Point corner1, Point corner2)
    {
        Left = left;
        Top = top;
        StartPoint = start;
        CornerPoint1 = corner1;
        CornerPoint2 = corner2;
    }
}
