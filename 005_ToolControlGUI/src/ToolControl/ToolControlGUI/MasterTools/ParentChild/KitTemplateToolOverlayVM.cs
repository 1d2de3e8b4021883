/*
 * Overlay for editing one parent–child row's minimum quantity, reload quantity and generic
 * location. The quantity text boxes are parsed into decimals as they change. On OK the values go
 * onto a shallow copy of the kit tool and are validated against the master tool, and then the
 * location picker's selection is read. Only when that selection is valid is the display object
 * updated in place, the callback invoked and the overlay closed; Cancel calls back with null.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.LocationGenerics;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControl.Database.Validators;

namespace ToolControlGUI.MasterTools.ParentChild
{
    public class KitTemplateToolOverlayVM : AbstractOverlayVM
    {
        #region Members

        private readonly MasterKitToolDisplay mKitTemplateToolDisplay;
        private readonly Action<MasterKitToolDisplay> mCallback;
        /// <summary>
        /// Holds -1 whenever the text does not parse, so bad input reaches ValidateQuantities as -1
        /// rather than as the last good value.
        /// </summary>
        private decimal mMinQuantity;
        private decimal? mReloadQuantity;
        private string mMinQuantityString;
        private string mReloadQuantityString;

        #endregion

        #region Properties

        public MasterToolIdCardVM IdCard { get; }
        public string SelectQuantitiesHeader => $"{GUIStrings.Select}: {GUIStrings.Quantity}";

        public string MinQuantityString
        {
            get
            {
                return mMinQuantityString;
            }
            set
            {
                if (mMinQuantityString != value)
                {
                    if (decimal.TryParse(value, out decimal minQuantity))
                    {
                        mMinQuantityString = value;
                        // Rounded to two places, so "3.456" is stored as 3.46 while the box keeps
                        // showing "3.456".
                        mMinQuantity = Math.Round(minQuantity, 2);
                    }
                    else
                    {
                        mMinQuantityString = value;
                        // An empty box also lands here, because only the reload quantity treats
                        // empty text as no value.
                        mMinQuantity = -1m;
                    }
                    OnPropertyChanged(nameof(MinQuantityString));
                }
            }
        }

        public string ReloadQuantityString
        {
            get
            {
                return mReloadQuantityString;
            }
            set
            {
                const int ErrorCode = -1;
                if (mReloadQuantityString != value)
                {
                    if (decimal.TryParse(value, out decimal reloadQuantity))
                    {
                        mReloadQuantityString = value;
                        mReloadQuantity = Math.Round(reloadQuantity, 2);
                    }
                    else if (String.IsNullOrEmpty(value))
                    {
                        // Empty or null text means no reload quantity, stored as null in both the
                        // string and the value.
                        mReloadQuantityString = null;
                        mReloadQuantity = null;
                    }
                    else
                    {
                        mReloadQuantityString = value;
                        mReloadQuantity = ErrorCode;
                    }
                    OnPropertyChanged(nameof(ReloadQuantityString));
                }
            }
        }

        public bool IsConsumable { get; }
        public string Units => mKitTemplateToolDisplay.Units;
        public LocationGenericsToolParentChildListSelectorVM LocationPicker { get; }
        public ICommand AnswerCommand { get; }

        #endregion

        #region Construction and destruction

        public KitTemplateToolOverlayVM(IDisplayManagerInfo info, MasterKitToolDisplay kitTemplateToolDisplay, Action<MasterKitToolDisplay> callback)
            : base(info)
        {
            IdCard = new MasterToolIdCardVM(info);
            IdCard.ChangeSelection(kitTemplateToolDisplay.MasterTool, null);
            mKitTemplateToolDisplay = kitTemplateToolDisplay;
            mCallback = callback;
            // Any behaviour that is not durable counts as consumable.
            IsConsumable = !ToolControlSystem.Enums.IssueBehaviorHelper.IsDurable(kitTemplateToolDisplay.MasterTool.IssueBehavior);
            LocationPicker = new LocationGenericsToolParentChildListSelectorVM(info, null, false, kitTemplateToolDisplay.KitTool.LocationGenericsId);
            MinQuantityString = kitTemplateToolDisplay.KitTool.MinQuantity.ToString();
            // A missing reload quantity turns into an empty string here, which the setter stores
            // as null.
            ReloadQuantityString = kitTemplateToolDisplay.KitTool.ReloadQuantity.ToString();
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.KitTemplateToolOverlayVM_AnswerCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => { Answered((bool)x); }
            };
        }

        #endregion

        #region Private methods

        private void Answered(bool answer)
        {
            if (answer)
            {
                Info.ErrorHandlerFactory.Get(() =>
                {
                    // Working on a copy leaves the row's KitTool untouched if validation fails or
                    // the location selection is invalid.
                    var newKitTemplateTool = mKitTemplateToolDisplay.KitTool.ShallowCopy();
                    newKitTemplateTool.MinQuantity = mMinQuantity;
                    newKitTemplateTool.ReloadQuantity = mReloadQuantity;
                    var validationErrors = WcfMasterToolParentChildValidator.ValidateQuantities(newKitTemplateTool, mKitTemplateToolDisplay.MasterTool);
                    if (validationErrors.Count > 0)
                    {
                        throw new ToolControlValidationException(ConditionLocations.AbstractParentChildEditor_OnKitTemplateToolEdited, validationErrors);
                    }

                    // When the picker reports an invalid selection, nothing is written and the
                    // overlay stays open.
                    LocationPicker.GetCurrentSelection((loc, isValid) =>
                    {
                        if (isValid)
                        {
                            newKitTemplateTool.LocationGenericsId = loc?.Id;

                            mKitTemplateToolDisplay.KitTool = newKitTemplateTool;
                            mKitTemplateToolDisplay.LocationGeneric = loc;
                            mCallback(mKitTemplateToolDisplay);
                            OnFinished();
                        }
                    });
                }, ConditionLocations.AbstractParentChildEditor_OnKitTemplateToolEdited)();
            }
            else
            {
                // A null callback tells OnKitTemplateToolEdited to return without changing
                // anything.
                mCallback(null);
                OnFinished();
            }
        }

        protected override void OnFinished()
        {
            LocationPicker?.Dispose();
            base.OnFinished();
        }

        #endregion
    }
}
