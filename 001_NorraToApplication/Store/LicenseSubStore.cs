/*
 * Holds the current License and raises Changed after each replacement; License stays null until
 * the first SetLicense call.
 */
using System;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Store
{
    public class LicenseSubStore
    {
        public License License { get; private set; }

        public EventHandlerWithAccumulation<LicenseSubStore, EventArgs> Changed { get; }

        public LicenseSubStore()
        {
            Changed = new EventHandlerWithAccumulation<LicenseSubStore, EventArgs>(this);
        }

        internal void SetLicense(License license)
        {
            // A null license throws before assignment, so Changed never fires for it.
            License = license ?? throw new ArgumentNullException(nameof(license));
            Changed.Raise(EventArgs.Empty);
        }
    }
}
