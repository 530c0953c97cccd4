/*
 * Two enums: registration steps ending in Complete, and two kinds of statistics.
 */
namespace MyCar.Droid
{
    public enum RegistrationStep
    {
        Step1,
        Step2,
        Step3,
        Complete
    }

    public enum StatsType
    {
        Exceeding,
        Exploatation
    }
}
