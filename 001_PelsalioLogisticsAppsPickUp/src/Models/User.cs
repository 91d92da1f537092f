/*
 * Holds a user's profile, password and transporter links; each UserTransporter pairs a transporter
 * id with a numeric status.
 */
using System.Collections.Generic;

namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    public class User
    {
        public string UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public IList<UserTransporter> Transporters { get; set; }
    }

    /// <summary>
    /// A link between a user and a transporter.
    /// </summary>
    public class UserTransporter
    {
        public string TransporterId { get; set; }
        /// <summary>
        /// Zero matches UserTransporterStatusTypeEnum.Unassigned.
        /// </summary>
        public int Status { get; set; }
    }
}
