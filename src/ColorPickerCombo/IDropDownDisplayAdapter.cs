/*
 * Contract for an adapter that shows a color and text on a wrapped control and reports drop-down
 * appearance changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
 
namespace ColorPickerCombo
{
  public interface IDropDownDisplayAdapter
  {
    Color Color { get; set; }
    string Text { get; set; }
    bool HasDropDownAppearance { get; set; }
    event EventHandler DropDownAppearanceChanged;
    Control Adaptee { get; }
  }
}
