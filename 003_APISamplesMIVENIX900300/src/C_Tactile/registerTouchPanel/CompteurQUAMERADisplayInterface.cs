/*
 * Contract for a counter display that is started, shown counts, stopped and tested.
 */
namespace MIVENIX
{
    public interface CompteurQUAMERADisplayInterface
    {
        bool displayCount(int value);

        bool start();

        void stop();

        bool test();
    }
}
