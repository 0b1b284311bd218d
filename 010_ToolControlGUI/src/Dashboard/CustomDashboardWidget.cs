/*
 * Holds one widget's placement on a dashboard grid (cell position, size, widget type and config
 * id) as a bindable, JSON-serializable record, and checks layouts against the grid limits of a
 * dashboard type. BuildWidgetForDisplay copies the placement into a new instance and attaches a
 * live widget from the factory, which is kept out of JSON. The static Validate checks each
 * widget's bounds and type first, and checks pairwise overlaps only when every widget passes.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;

using Common;

namespace ToolControlGUI.Dashboard
{
    [Serializable]
    public class CustomDashboardWidget
        : NotifyPropertyChangedBase, ILoggable
    {
        /// <summary>
        /// Grid width in cells for the dashboard type; the admin and tool crib dashboards are 16
        /// wide, the portal dashboard 8, and the tool display has no dashboard grid.
        /// </summary>
        public static int MaxDashboardWidth(CustomizationTypes type)
        {
            switch (type)
            {
                case CustomizationTypes.AdminDashboard:
                case CustomizationTypes.ToolCribDashboard:
                    return 16;
                case CustomizationTypes.PortalDashboard:
                    return 8;
                case CustomizationTypes.ToolDisplay:
                    // ToolDisplay throws a different exception from unlisted values, so validating
                    // a ToolDisplay layout throws rather than returning errors.
                    throw new NotSupportedException(type.ToString());
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Grid height in cells; the admin and tool crib dashboards are 8 tall, the portal 16,
        /// mirroring the widths.
        /// </summary>
        public static int MaxDashboardHeight(CustomizationTypes type)
        {
            switch (type)
            {
                case CustomizationTypes.AdminDashboard:
                case CustomizationTypes.ToolCribDashboard:
                    return 8;
                case CustomizationTypes.PortalDashboard:
                    return 16;
                case CustomizationTypes.ToolDisplay:
                    throw new NotSupportedException(type.ToString());
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        private int mX;
        public int X
        {
            get
            {
                return mX;
            }
            set
            {
                mX = value;
                OnPropertyChanged("X");
            }
        }

        private int mY;
        public int Y
        {
            get
            {
                return mY;
            }
            set
            {
                mY = value;
                OnPropertyChanged("Y");
            }
        }

        private int mHeight;
        public int Height
        {
            get
            {
                return mHeight;
            }
            set
            {
                mHeight = value;
                OnPropertyChanged("Height");
            }
        }

        private int mWidth;
        public int Width
        {
            get
            {
                return mWidth;
            }
            set
            {
                mWidth = value;
                OnPropertyChanged("Width");
            }
        }

        private DashboardWidgetTypes mWidgetType;
        public DashboardWidgetTypes WidgetType
        {
            get
            {
                return mWidgetType;
            }
            set
            {
                mWidgetType = value;
                OnPropertyChanged("WidgetType");
            }
        }

        /// <summary>
        /// Defaults to 0 from the constructor and is passed through to the widget factory.
        /// </summary>
        public int ConfigId { get; set; }

        private AbstractDashboardWidget mWidget;
        /// <summary>
        /// Only placement data is persisted; the live view model is rebuilt by
        /// BuildWidgetForDisplay after loading.
        /// </summary>
        [JsonIgnore]
        public AbstractDashboardWidget Widget
        {
            get
            {
                return mWidget;
            }
            set
            {
                mWidget = value;
                OnPropertyChanged("Widget");
            }
        }

        public CustomDashboardWidget(
            DashboardWidgetTypes widgetType,
            int x,
            int y,
            int width,
            int height,
            int configId = 0)
        {
            // X and Y go through their setters and raise change notifications; the other values
            // are written straight to fields without notifications.
            X = x;
            Y = y;
            mHeight = height;
            mWidth = width;
            mWidgetType = widgetType;
            ConfigId = configId;
        }

        public CustomDashboardWidget BuildWidgetForDisplay(
            int? currentLocationIdOverride,
            DashboardWidgetFactory widgetFactory)
        {
            // Builds a new instance so that the stored layout entry itself never holds a live
            // widget.
            return new CustomDashboardWidget(WidgetType, X, Y, Width, Height, ConfigId)
            {
                Widget = widgetFactory.MakeCustomWidget(mWidgetType, currentLocationIdOverride, ConfigId)
            };
        }

        private CustomDashboardWidget()
        {
        }

        public string LogInfo()
        {
            // For example, "WidgetType = Foo; @ (2, 0) Size = 4 x 3;".
            return $"{"WidgetType"} = {WidgetType}; @ ({X}, {Y}) Size = {Width} x {Height};";
        }

        /// <summary>
        /// All of our validators return a list of errors rather than just throwing a ValidationException.
        /// </summary>
        public List<ValidationError> Validate(
            CustomizationTypes customType)
        {
            List<ValidationError> ret = new List<ValidationError>();

            // Cells are zero-based, so on a 16-wide grid X = 12 with Width = 4 reaches 16 and
            // passes, while Width = 5 reaches 17 and fails.
            if (X < 0
                || Y < 0
                || Width < 1
                || X + Width > MaxDashboardWidth(customType)
                || Height < 1
                || Y + Height > MaxDashboardHeight(customType))
            {
                // At most one bounds error is added per widget, whichever limit is broken.
                ret.Add(new ValidationError(-1, ValidationErrorTypes.Constraint, FieldTypes.Location, $"{X}, {Y} <{Width} x {Height}>", "out of bounds"));
            }

            // Catches integer values cast to the enum, such as values read from JSON, that match
            // no named member.
            if(!Enum.IsDefined(typeof(DashboardWidgetTypes), mWidgetType))
            {
                ret.Add(new ValidationError(-1, ValidationErrorTypes.Constraint, FieldTypes.Location, mWidgetType.ToString(), nameof(DashboardWidgetTypes)));
            }

            return ret;
        }

        public static List<ValidationError> Validate(List<CustomDashboardWidget> allDashboardWidgets, CustomizationTypes customType)
        {
            List<ValidationError> ret = new List<ValidationError>();

            // A null list gives a single NotFound error, while an empty list gives no errors.
            if (allDashboardWidgets == null)
            {
                ret.Add(new ValidationError(-1, ValidationErrorTypes.NotFound, FieldTypes.Location, customType.ToString(), null));
                return ret;
            }

            foreach (CustomDashboardWidget widget in allDashboardWidgets)
            {
                ret.AddRange(widget.Validate(customType));
            }

            // Overlaps are only checked once every widget is individually valid.
            if(ret.Count > 0)
            {
                return ret;
            }

            // Overlaps are their own kind of error.

            for (int i = 0; i < allDashboardWidgets.Count; i++)
            {
                for (int j = i + 1; j < allDashboardWidgets.Count; j++)
                {
                    if (allDashboardWidgets[i].Overlap(allDashboardWidgets[j]))
                    {
                        ret.Add(new ValidationError(-1, ValidationErrorTypes.Unique, FieldTypes.Location, customType.ToString(), "overlap"));
                        // Stops at the first overlap for widget i, so each widget adds at most one
                        // overlap error and the errors do not say which pair collided.
                        break;
                    }
                }
            }

            return ret;
        }

        public bool Overlap(CustomDashboardWidget other)
        {
            // Right and bottom are inclusive cell indexes: X = 0 with Width = 4 gives right = 3,
            // so a neighbour at X = 4 touches but does not overlap.
            int right = X + Width - 1;
            int bottom = Y + Height - 1;

            int otherRight = other.X + other.Width - 1;
            int otherBottom = other.Y + other.Height - 1;

            // Two rectangles are disjoint when one lies wholly left of, right of, above or below
            // the other; the overlap result is the negation of that.
            return !(otherRight < X
                || other.X > right
                || otherBottom < Y
                || other.Y > bottom);
        }
    }
}
