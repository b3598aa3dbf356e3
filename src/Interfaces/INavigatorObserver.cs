/*
 * Contract for being told whether backward and forward navigation should be enabled.
 */
namespace SyviZa.Interfaces
{
    public interface INavigatorObserver
    {
        void EnableBackwardNav(bool isBackwardNavEnabled);
        void EnableForwardNav(bool isForwardNavEnabled);
    }
}
