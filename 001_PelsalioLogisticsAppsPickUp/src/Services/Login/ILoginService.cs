/*
 * Contract for signing in, exchanging a username and password for a Token.
 */
using Pelsalio.Logistics.Apps.PickUp.Models;

using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Login
{
	public interface ILoginService
	{
		Task<Token> LoginAsync(string username, string password);
	}
}
