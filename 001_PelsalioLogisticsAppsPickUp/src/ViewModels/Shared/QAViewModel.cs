/*
 * Loads question-and-answer entries from the QA service into an observable list through an async
 * command.
 */
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Services.Qa;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared
{
    public class QAViewModel : BaseViewModel
    {
        private IQaService _qaService => DependencyService.Get<IQaService>();

        public ICommand LoadItemsCommad { get; }

        public ObservableCollection<QA> QuestionsAndAnswers { get; }

        public QAViewModel()
        {
            QuestionsAndAnswers = new ObservableCollection<QA>();
            LoadItemsCommad = new AsyncCommand(OnLoadItemsCommand);
        }

        /// <summary>
        /// The list is cleared only after the fetch completes, so earlier entries stay visible
        /// while it runs, and each reload replaces the entries rather than appending to them.
        /// </summary>
        private async Task OnLoadItemsCommand()
        {
            var result = await _qaService.GetQaAsync();

            QuestionsAndAnswers.Clear();

            foreach (var qa in result)
            {
                QuestionsAndAnswers.Add(qa);
            }
        }
    }
}
