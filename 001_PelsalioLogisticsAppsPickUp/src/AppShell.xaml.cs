/*
 * Builds the app's Shell navigation container and registers extra route names for pages outside
 * the Shell's own items: login, a shared modal page, assignment handling and profile pages. Each
 * route string is the page's class name, so navigation calls must pass the same nameof value.
 */
using Pelsalio.Logistics.Apps.PickUp.Views;
using Pelsalio.Logistics.Apps.PickUp.Views.Assignments;
using Pelsalio.Logistics.Apps.PickUp.Views.Login;
using Pelsalio.Logistics.Apps.PickUp.Views.Profile;
using Pelsalio.Logistics.Apps.PickUp.Views.Shared;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp
{
   public partial class AppShell : Xamarin.Forms.Shell
   {
      public AppShell()
      {
         // Loads the Shell items declared in the paired XAML file before the extra routes are
         // added.
         InitializeComponent();

         // Routing keeps these routes in static state, so each page can be reached by name from
         // anywhere, and renaming a page class changes its route.
         Routing.RegisterRoute( nameof(LoginPage), typeof(LoginPage) );
         Routing.RegisterRoute( nameof(RegistrationPage), typeof(RegistrationPage) );
         Routing.RegisterRoute( nameof(ForgotPasswordPage), typeof(ForgotPasswordPage) );
         Routing.RegisterRoute( nameof(ChangePasswordPage), typeof(ChangePasswordPage) );

         Routing.RegisterRoute( nameof(ModalPage), typeof(ModalPage) );

         Routing.RegisterRoute( nameof(AssignmentDetailPage), typeof(AssignmentDetailPage) );
         Routing.RegisterRoute( nameof(AssignmentScanPage), typeof(AssignmentScanPage) );
         Routing.RegisterRoute( nameof(AssignmentBarcodeScannerPage), typeof(AssignmentBarcodeScannerPage) );
         Routing.RegisterRoute( nameof(AssignmentBarcodesPage), typeof(AssignmentBarcodesPage) );
         Routing.RegisterRoute( nameof(AssignmentsForStorePage), typeof(AssignmentsForStorePage) );
         Routing.RegisterRoute( nameof(QAPage), typeof(QAPage) );
         Routing.RegisterRoute( nameof(AssignmentBagsWithoutBarcodePage), typeof(AssignmentBagsWithoutBarcodePage) );
         Routing.RegisterRoute( nameof(AssignmentCompleteWithoutScanningPage), typeof(AssignmentCompleteWithoutScanningPage) );

         Routing.RegisterRoute( nameof(PersonalInformationPage), typeof(PersonalInformationPage) );
         Routing.RegisterRoute( nameof(FriendRequestPage), typeof(FriendRequestPage) );
      }
   }
}
