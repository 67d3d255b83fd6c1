/*
 * Handlers a connection controller implements to react when common settings, Tx settings or the
 * network change.
 */
using System;
using AppAndDevice;
using Solnerel.Types;

namespace Solnerel.Tx
{
  internal interface IConnectionControllerEvents
  {
    void CommonSettingsControllerChangedHandler(object sender, EventArgs e);
    void TxSettingsControllerChangedHandler(object sender, EventArgs<TxSettings> e);
    void NetworkChangedHandler(object sender, EventArgs e);
  }
}
