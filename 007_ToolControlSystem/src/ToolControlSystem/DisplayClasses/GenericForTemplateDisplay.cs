/*
 * Holds one generic as a template offers it, for binding on screen: a fixed id, name and template
 * id, plus two toggles that raise property-change notifications. Changing WorkOrderEnabled also
 * runs the callback given to the constructor, while changing IsSelected only notifies. ToWcf packs
 * the template id, generic id and work-order flag into a junction record for the service.
 */
using System;
using Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    //  A generic (secondary work location) as a template offers it: whether the template holds it, and whether
    //  picking it asks for a work order
    public class GenericForTemplateDisplay : NotifyPropertyChangedBase, IScreenObject
    {
        private readonly Action mChangedCallback;
        private bool mIsSelected;
        private bool mWorkOrderEnabled;

        public GenericForTemplateDisplay(int id, string name, int templateId = 0, bool isSelected = false, bool workOrderEnabled = false, Action changedCallback = null)
        {
            Id = id;
            DisplayName = name;
            TemplateId = templateId;
            mIsSelected = isSelected;
            mWorkOrderEnabled = workOrderEnabled;
            mChangedCallback = changedCallback;
        }

        public int Id { get; }
        public string DisplayName { get; }
        public int TemplateId { get; }

        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool WorkOrderEnabled
        {
            get => mWorkOrderEnabled;
            set
            {
                mWorkOrderEnabled = value;
                OnPropertyChanged(nameof(WorkOrderEnabled));
                // Runs after the notification, so the callback sees the new value; with no
                // callback nothing more happens.
                mChangedCallback?.Invoke();
            }
        }

        public WcfTemplateGenericJunction ToWcf()
        {
            // IsSelected is not part of the record, so only the work-order flag of a selected
            // generic reaches the service.
            return new WcfTemplateGenericJunction(TemplateId, Id, WorkOrderEnabled);
        }
    }
}
