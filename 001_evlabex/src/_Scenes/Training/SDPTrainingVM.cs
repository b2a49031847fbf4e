using System.Linq;

namespace evlabex._Scenes.Training
{
    /// <summary>
    /// Progress of the tooltip sequence, one flag per tip number. A page sets a tip's flag when it
    /// shows the tip, and calls ToolTipComplete when the tip is closed.
    /// </summary>
    public static class SDPTrainingVM
    {
        public static bool[] TrainingProgressArray { get; private set; }

        public static bool TrainingIsComplete { get; set; }

        /// <summary>
        /// Starts over with every tip not yet shown.
        /// </summary>
        public static void CreateNewTrainingProgressArray(int count)
        {
            TrainingProgressArray = new bool[count];
            TrainingIsComplete = false;
        }

        /// <summary>
        /// Marks the tip done; training is complete once every tip is done.
        /// </summary>
        public static void ToolTipComplete(int index)
        {
            TrainingProgressArray[index] = true;
            TrainingIsComplete = TrainingProgressArray.All(done => done);
        }
    }
}
