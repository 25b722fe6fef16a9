using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// The short form of the functional outcomes of sleep questionnaire.
    /// </summary>
    public class ShortFOSQData : FOSQData
    {
        public ShortFOSQData(DateTime interactionTime)
            : base(interactionTime, 3)
        {
        }
    }
}
