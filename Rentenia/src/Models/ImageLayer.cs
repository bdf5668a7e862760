/*
 * Plain data holder for one image layer: file path, opacity defaulting to full, integer position
 * and size.
 */
namespace Rentenia.Models;

public class ImageLayer
{
    public string ImagePath { get; set; } = string.Empty;
    public float Opacity { get; set; } = 1.0f; 
    public int X { get; set; }              
    public int Y { get; set; }              
    public int Width { get; set; }          
    public int Height { get; set; }         
}
