/*
 * Declares a single method, GetUrl, that supplies a URL as a string.
 */
namespace PelteMex
{
    public interface IBaseUrl
    {
        string GetUrl();
    }
}
