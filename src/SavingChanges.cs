/*
 * Declares a SavingChanges delegate taking a sender and EventArgs.
 */
using System;

namespace Dalrimex.Audit.Targets.MongoDb
{
    public delegate void SavingChanges(object sender, EventArgs e);
}
