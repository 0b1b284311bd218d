/*
 * Holds an employee PIN in one of two forms: a raw Pin awaiting hashing, built by the (id, pin)
 * constructor, or a stored hash and salt, built by the (id, hash, salt) constructor. Setters are
 * private, so UpdateSaltAndHash is the only way to turn a raw PIN into its hashed form; it clears
 * Pin. NeedsServiceUpdate stays true while a raw PIN is present or Delete is set.
 * CreateDeleteDefault builds a delete request, and LogInfo reports which parts are present, never
 * their values.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Security.Cryptography;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfEmployeePin : ILoggable
    {

        #region Data Members

        [DataMember, ExcludeFromUpdateTest]
        public Int32 EmployeeId { get; private set; }

        [DataMember]
        public string Hash { get; private set; }

        [DataMember]
        public string Salt { get; private set; }
        
        [DataMember, ExcludeFromUpdateTest, ExcludeFromMatchTest]
        public string Pin { get; private set; }

        [DataMember, ExcludeFromUpdateTest, ExcludeFromMatchTest]
        public bool Delete { get; set; }

        #endregion
        #region Constructors

        public WcfEmployeePin(Int32 employeeId, string hash, string salt)
            : this(employeeId, hash, salt, null)
        {
        }

        public WcfEmployeePin(Int32 employeeId, string pin)
            : this(employeeId, null, null, pin)
        {
        }

        private WcfEmployeePin(Int32 employeeId, string hash, string salt, string pin)
        {
            EmployeeId = employeeId;
            Hash = hash;
            Salt = salt;
            Pin = pin;
        }

        private WcfEmployeePin()
        {
        }

        #endregion
        #region Methods

        /// <summary>
        /// Keeps Pin and Delete, so the copy reports the same NeedsServiceUpdate as the source.
        /// </summary>
        public WcfEmployeePin Copy()
        {
            return new WcfEmployeePin(this.EmployeeId, this.Hash, this.Salt, this.Pin) { Delete = this.Delete };
        }

        /// <summary>
        /// Clearing Pin makes NeedsServiceUpdate false unless Delete is set. A null override keeps
        /// the current EmployeeId; an override of 7 sets it to 7.
        /// </summary>
        public void UpdateSaltAndHash(string salt, string hash, Int32? employeeIdOverride = null)
        {
            Pin = null;
            Salt = salt;
            Hash = hash;
            EmployeeId = employeeIdOverride ?? EmployeeId;
        }

        #endregion

        [ExcludeFromUpdateTest, ExcludeFromMatchTest]
        public bool NeedsServiceUpdate
        {
            get
            {
                return this.Pin != null || this.Delete;
            }
        }

        /// <summary>
        /// Writes only the names of Pin, Hash and Salt when present, so secret values never reach
        /// the log.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder log = new StringBuilder();
            log.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            if (Pin != null)
            {
                log.Append($"{nameof(Pin)}; ");
            }
            if (Hash != null)
            {
                log.Append($"{nameof(Hash)}; ");
            }
            if (Salt != null)
            {
                log.Append($"{nameof(Salt)}; ");
            }
            log.Append($"{nameof(Delete)} = {Delete}; ");
            return log.ToString();
        }

        /// <summary>
        /// Uses the literal "delete" for hash and salt and sets Delete, so NeedsServiceUpdate is
        /// true for the result.
        /// </summary>
        public static WcfEmployeePin CreateDeleteDefault(Int32 employeeId)
        {
            return new WcfEmployeePin(employeeId, "delete", "delete")
            {
                Delete = true
            };
        }
    }
}
