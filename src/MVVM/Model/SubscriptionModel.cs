/*
 * Subscription from the API. Either end date is null when the JSON gives none.
 */
using System;

namespace PelraLix.MVVM.Model
{
    public class SubscriptionModel
    {
        public string Name { get; set; }
        public DateTime? EndsAt { get; set; }
        public DateTime? TrialEndsAt { get; set; }
    }
}
