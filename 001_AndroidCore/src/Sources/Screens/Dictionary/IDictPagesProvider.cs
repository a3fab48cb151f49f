/*
 * Contract that creates fragments for a word's list of senses and for a single sense.
 */
using Mobile.Core.ViewModel.Dictionary;

namespace Android.Core.Sources.Screens.Dictionary
{
    public interface IDictPagesProvider
    {
        SensesListFragment GetSensesListFrg(WordViewModel model);
        SenseFragment GetConcreateSenseFrg(SenseViewModel sense);
    }
}
