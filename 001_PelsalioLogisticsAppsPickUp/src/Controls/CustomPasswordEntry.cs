namespace Pelsalio.Logistics.Apps.PickUp.Controls
{
    /// <summary>
    /// A <see cref="CustomEntry"/> that hides what is typed.
    /// </summary>
    public class CustomPasswordEntry : CustomEntry
    {
        public CustomPasswordEntry()
        {
            Entry.IsPassword = true;
        }
    }
}
