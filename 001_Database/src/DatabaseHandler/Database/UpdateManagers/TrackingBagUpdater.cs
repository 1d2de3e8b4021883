/*
 * Creates or deletes a tracking bag together with the tag that points to it. To create,
 * ManageUpdate inserts a bag row, takes its new ID and adds a tag carrying that ID. To delete, it
 * reads the tag, deletes the tag and then deletes the bag named by the tag's TrackingID. Validate
 * checks the conditions that ManageUpdate relies on. LogChanges and GetPreviousInfo read
 * TrackingBagId, which is 0 until ManageUpdate sets it.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControl.Database.Validators;
using ToolControlSystem.Interfaces;

namespace ToolControl.Database.UpdateManagers
{
    public class TrackingBagUpdater : IDbUpdateManager
    {
        // IUpdateManager
        public ConditionLocations ConditionLocation => ConditionLocations.DbTrackingBagUpdate;
        /// <summary>
        /// A new empty list is returned on every read, so events added to it are not kept.
        /// </summary>
        public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();

        // TrackingBagUpdater
        public int TrackingBagId { get; private set; }

        private readonly string mBagTag;
        private readonly bool mIsDeleting;

        public TrackingBagUpdater(string bagTag, bool isDeleting)
        {
            mBagTag = bagTag;
            mIsDeleting = isDeleting;
        }

        // IUpdateManager
        public string GetPreviousInfo()
        {
            // Reports 0 before ManageUpdate has run.
            return $"{nameof(TrackingBagId)} = {TrackingBagId}";
        }

        public string GetUpdateInfo()
        {
            // A null tag is reported as "(Empty)" without mentioning the delete flag.
            if (mBagTag == null)
            {
                return "(Empty)";
            }

            var retVal = new System.Text.StringBuilder();
            retVal.Append("mBagTag = " + mBagTag + "; ");
            retVal.Append($"{nameof(mIsDeleting)} = {mIsDeleting}; ");
            
            return retVal.ToString();
        }

        public string GetUpdateType()
        {
            return nameof(TrackingBagUpdater);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            //Whether deleting or creating, create a new (temporary) tracking bag so the event can be logged off of it.
            var log = new WcfTrackingBag(TrackingBagId) { Tag = mBagTag };
            return TrackingBagChangeLogger.LogChanges(log, mIsDeleting, logInfo);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // At the time of creation or deletion, "TrackingID" is always null on the WcfTag

            TrackingBagDb trackingBagDb = new TrackingBagDb(logInfo.DbConnection);
            TagDb tagDb = new TagDb(logInfo.DbConnection);
            if (mIsDeleting)
            {
                // The tag is read before it is deleted so that its TrackingID is still available.
                // The .Value calls assume that Validate has already confirmed the tag exists and
                // has a TrackingID.
                WcfTag tag = tagDb.GetByTag(mBagTag);
                tagDb.Delete(mBagTag);
                trackingBagDb.Delete(tag.TrackingID.Value);
                TrackingBagId = tag.TrackingID.Value;
            }
            else
            {
                // The ID returned by Add links the new tag to the new bag.
                TrackingBagId = trackingBagDb.Add();
                tagDb.Add(new WcfTag(mBagTag, null, null, null, TrackingBagId));
            }
        }

        // IDbUpdateManager
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            if (mIsDeleting)
            {
                TagDb tagDb = new TagDb(logInfo.DbConnection);
                WcfTag tag = tagDb.GetByTag(mBagTag);
                // A delete requires an existing tag that is linked to a bag; each failure returns
                // a single error.
                if (tag == null)
                {
                    return new List<ValidationError>
                    {
                        new ValidationError(-1, ValidationErrorTypes.ExpectedRecordNotFound, FieldTypes.Tag, mBagTag)
                    };
                }

                if (tag.TrackingID == null)
                {
                    return new List<ValidationError>
                    {
                        new ValidationError(-1, ValidationErrorTypes.DependencyFailure, FieldTypes.Tag, mBagTag, "Tag is not associated with a tracking bag")
                    };
                }
            }
            else
            {
                // The collision rule passed in treats any existing tag with this value as a
                // conflict, so creating a bag needs an unused tag.
                if (!TagValidator.ValidateTag(mBagTag, -1, logInfo.DbConnection, IsTagCollision, out ValidationError error))
                {
                    return new List<ValidationError> {error};
                }
            }

            return new List<ValidationError>();
        }

        private static bool IsTagCollision(WcfTag existingTag)
        {
            return existingTag != null;
        }
    }
}
