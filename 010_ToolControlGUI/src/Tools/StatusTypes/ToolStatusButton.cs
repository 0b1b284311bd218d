/*
 * Declares two WPF attached properties, an int status id target and a match background brush. Each
 * has the static Get and Set accessor pair that WPF needs to set and read it on any
 * DependencyObject, including from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Common;
using ToolControlSystem.LocalizedText;
using System.Windows.Media;

namespace ToolControlGUI.Tools.StatusTypes
{
   public class ToolStatusButton
   {
      public static DependencyProperty StatusIdTargetProperty = DependencyProperty.RegisterAttached("StatusIdTarget", typeof(int), typeof(ToolStatusButton));

      public static int GetStatusIdTarget(DependencyObject obj)
      {
         // No metadata is registered, so an unset value reads as the int default, 0, and the cast
         // holds.
         return (int)obj.GetValue(StatusIdTargetProperty);
      }

      public static void SetStatusIdTarget(DependencyObject obj, int value)
      {
         obj.SetValue(StatusIdTargetProperty, value);
      }
      
      public static DependencyProperty MatchBackgroundBrushProperty = DependencyProperty.RegisterAttached("MatchBackgroundBrush", typeof(Brush), typeof(ToolStatusButton));

      public static Brush GetMatchBackgroundBrush(DependencyObject obj)
      {
         // With no registered default, an unset brush reads back as null.
         return (Brush)obj.GetValue(MatchBackgroundBrushProperty);
      }

      public static void SetMatchBackgroundBrush(DependencyObject obj, Brush value)
      {
         obj.SetValue(MatchBackgroundBrushProperty, value);
      }
   }
}
