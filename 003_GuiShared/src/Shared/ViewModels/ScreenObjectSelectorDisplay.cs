/*
 * Wraps a screen object as a selectable menu entry, pairing it with a select command, an optional
 * background colour, a grouping, a tooltip and a visibility flag that notifies on change. A
 * constructor can take a ready command, or an action that the display manager's command factory
 * turns into a command. It can also take a plain label with an action and a Color; the label then
 * becomes a NameId with id -1, and the colour is stored as a hex string. Id and the names are read
 * through the wrapped object.
 */
using Common;
using System;
using System.Drawing;
using System.Windows.Input;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace GuiShared.ViewModels
{
    public class ScreenObjectSelectorDisplay : NotifyPropertyChangedBase, IScreenObject, IMenuButtonProvider
    {
        #region Fields

        private bool mIsVisible;

        #endregion Fields

        #region Constructors

        public ScreenObjectSelectorDisplay(IScreenObject screenObject, ICommand selectCommand, string background = null, bool isVisible = true, string grouping = null, string toolTip = null)
        {
            ScreenObject = screenObject;
            SelectCommand = selectCommand;
            Background = background;
            IsVisible = isVisible;
            Grouping = grouping;
            ToolTip = toolTip;
        }

        public ScreenObjectSelectorDisplay(IScreenObject screenObject, Action<IScreenObject> selectAction, IDisplayManagerBase info, string background = null, bool isVisible = true, string grouping = null, string toolTip = null)
            : this(screenObject, ConvertActionToCommand(selectAction, info), background, isVisible, grouping, toolTip)
        { }

        /// <summary>
        /// Background is first passed on as null, then set here from the Color.
        /// </summary>
        public ScreenObjectSelectorDisplay(string selectorString, Action selectAction, IDisplayManagerBase info, Color? background = null, bool isVisible = true, string grouping = null, string toolTip = null)
            : this(ConvertSelectorStringToScreenObject(selectorString), ConvertActionToCommand(selectAction, info), null, isVisible, grouping, toolTip)
        {
            if (background != null)
            {
                Color backColor = (Color)background;
                // Alpha is dropped, so R 255, G 128, B 0 gives "#FF8000".
                Background = "#" + backColor.R.ToString("X2") + backColor.G.ToString("X2") + backColor.B.ToString("X2");
            }
        }

        #endregion Constructors

        #region Methods

        private static ICommand ConvertActionToCommand(Action<IScreenObject> theAction, IDisplayManagerBase info)
        {
            // The command parameter is cast to IScreenObject before it reaches the action, and
            // withParam is true only when an action was given.
            return info.CommandFactory.Create(x => theAction((IScreenObject)x), ConditionLocations.ScreenObjectSelector, handlerType: HandlerType.DisplayOverlay_Background, withParam: theAction != null);
        }

        private static ICommand ConvertActionToCommand(Action theAction, IDisplayManagerBase info)
        {
            // A null Action stays null instead of being wrapped, so the overload above sees it as
            // absent.
            return ConvertActionToCommand(theAction == null ? null : new Action<IScreenObject>(x => theAction()), info);
        }

        private static NameId ConvertSelectorStringToScreenObject(string selectorString)
        {
            // Label-only entries get id -1 and use the label as their name.
            return new NameId(-1, selectorString);
        }

        #endregion Methods

        #region Properties

        public int Id => ScreenObject.Id;
        public string DisplayName => ScreenObject.DisplayName;
        /// <summary>
        /// The short name is simply the full display name.
        /// </summary>
        public string ShortDisplayName => DisplayName;
        public string Grouping { get; }
        public string ToolTip { get; }

        public IScreenObject ScreenObject { get; }

        public ICommand SelectCommand { get; }

        public string Background { get; }

        public bool IsVisible
        {
            get => mIsVisible;
            set
            {
                // Notifies only on an actual change.
                if (value != mIsVisible)
                {
                    mIsVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        #endregion Properties
    }
}
