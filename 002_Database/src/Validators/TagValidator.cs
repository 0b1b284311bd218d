/*
 * Checks a tag string's form and then looks it up in the database to detect collisions. A found
 * tag is turned into an error that names what it is already linked to. The caller supplies
 * isCollisionCheck, which decides whether a found tag conflicts with the item being validated.
 */
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class TagValidator
    {
        /// <summary>
        /// This is the inclusive maximum tag length: 256 characters pass, 257 fail.
        /// </summary>
        public const int MAX_TAG_LENGTH = 256;

        /// <summary>
        /// Links are checked in a fixed order: tool, location, master tool, then tracking item. The
        /// first link present decides the error, so a tag linked to both a tool and a location
        /// reports the tool. A tag with no link gets a generic duplicate error.
        /// </summary>
        public static ValidationError BuildTagCollisionError(WcfTag existingTag, int itemId)
        {
            if (existingTag.ToolId.HasValue)
            {
                return new ValidationError(itemId, TagCollisionTypes.Tool, existingTag.ToolId.Value, existingTag.Tag);
            }

            if (existingTag.LocationId.HasValue)
            {
                return new ValidationError(itemId, TagCollisionTypes.Location, existingTag.LocationId.Value, existingTag.Tag);
            }

            if (existingTag.MasterToolID.HasValue)
            {
                return new ValidationError(itemId, TagCollisionTypes.Assignment, existingTag.MasterToolID.Value, existingTag.Tag);
            }

            if (existingTag.TrackingID.HasValue)
            {
                return new ValidationError(itemId, TagCollisionTypes.Item, existingTag.TrackingID.Value, existingTag.Tag);
            }

            return new ValidationError(itemId, ValidationErrorTypes.DuplicateData, FieldTypes.TagBarcode, existingTag.Tag, "existing tag with no links");
        }

        /// <returns><c>false</c> when given an error message to display</returns>
        public static bool ValidateTag(string tag, int itemId, DbConnection dbConnection, System.Func<WcfTag, bool> isCollisionCheck, out ValidationError error)
        {
            // A null tag means there is nothing to validate and returns true with a null error.
            // Only non-null tags are checked.
            if (tag != null)
            {
                // Empty or whitespace-only tags are reported as missing rather than invalid.
                if (string.IsNullOrWhiteSpace(tag))
                {
                    error = new ValidationError(
                        itemId,
                        ValidationErrorTypes.ItemNotFound,
                        FieldTypes.TagBarcode,
                        tag
                    );
                    return false;
                }

                if (tag.Length > MAX_TAG_LENGTH)
                {
                    error = new ValidationError(itemId, ValidationErrorTypes.ExceedsCharacterLimit, FieldTypes.TagBarcode, tag, $"< {MAX_TAG_LENGTH}");
                    return false;
                }

                // The database is queried only after the format checks pass. A found tag counts as
                // a collision only when the caller's predicate agrees.
                var existingTag = new Database.Update.TagDb(dbConnection).GetByTag(tag);

                if (existingTag != null && isCollisionCheck(existingTag))
                {
                    error = BuildTagCollisionError(existingTag, itemId);
                    return false;
                }
            }

            error = null;
            return true;
        }
    }
}
