/*
 * A log4net filter that accepts or denies an event only when every inner filter accepts it.
 */
using System;
using System.Collections.Generic;
using log4net.Core;
using log4net.Filter;

namespace Utilities.Device
{
    public class AndFilter : FilterSkeleton
    {
        public bool AcceptOnMatch { get; set; } = true;

        /// <summary>
        /// Each assignment appends another inner filter instead of replacing one.
        /// </summary>
        public IFilter Filter
        {
            set
            {
                this.filters.Add(value);
            }
        }

        private readonly IList<IFilter> filters = new List<IFilter>();

        public override FilterDecision Decide(LoggingEvent loggingEvent)
        {
            if (loggingEvent == null)
            {
                throw new ArgumentNullException("AndFilter.Decide: loggingEvent is null.");
            }

            foreach (IFilter filter in this.filters)
            {
                // Deny or Neutral from any inner filter ends the loop with Neutral, so the next
                // filter in the chain decides; with no inner filters, AcceptOnMatch alone decides.
                if (filter.Decide(loggingEvent) != FilterDecision.Accept)
                {
                    return FilterDecision.Neutral;
                }
            }

            return this.AcceptOnMatch ? FilterDecision.Accept : FilterDecision.Deny;
        }

        public override void ActivateOptions()
        {
            base.ActivateOptions();
        }
    }
}
