/*
 * Declares an async message with one button and an async two-button question that returns a bool.
 */
using System.Threading.Tasks;

namespace PelteMex
{
	public interface IMessageService
	{
		Task ShowAsync(string title, string message, string button );
		Task<bool> AskAsync(string title, string message, string firstButton, string secondButton);
	}
}
