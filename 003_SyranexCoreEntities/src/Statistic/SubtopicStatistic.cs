/*
 * Storable per-player statistic row with Index attributes on PlayerId and Grade. It has a separate
 * capitalised Id field beside the inherited lowercase id.
 */
using System;
using Sqo.Attributes;

namespace Syranex.Core.Entities.Statistic
{
    public class SubtopicStatistic : ADbObject
    {
        [Index]
        public string PlayerId;
        [Index]
        public int Grade;
        public string Name;
        public int AnswersCount;
        public double CorrectAnswersPercent;
        public string Id;
    }
}
