namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Enums
{
    /// <summary>
    /// The kinds of success page; passed as the ModalType query value and compared as text.
    /// </summary>
    public static class ModalTypeEnum
    {
        public const string ForgotPassword = nameof(ForgotPassword);
        public const string Registration = nameof(Registration);
        public const string FriendRequest = nameof(FriendRequest);
        public const string ChangePassword = nameof(ChangePassword);
        public const string UpdateUserInformation = nameof(UpdateUserInformation);
    }
}
