/*
 * Signature for a method that receives an Action and is named for running it on the main UI.
 */
using System;

namespace Solnerel.Rx
{
    public delegate void RunOnMainUIDelegate(Action action);
}
