/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace Android.Core.Sources.Practice.Controllers
{
    class GapExerciceController
    {
        public GapExerciceController()
        {

        }
    }
}
