/*
 * An activity with the Holo light theme that adds no behavior.
 */
using Android.App;

namespace ZalvaBex
{
    [Activity(Theme = "@android:style/Theme.Holo.Light")]
    public class CovidSurvey : Activity
    {
    }
}
