/*
 * Chooses default streaming parameters from the operational mode, routing scheme and a few flags,
 * returning null when the mode gets no defaults. Only the fields a mode sets are non-null; the
 * rest stay null in the returned StreamingParameters.
 */
using Solnerel.Types;

namespace Solnerel.Device {
  public sealed class StreamingParametersFactory {
    /// <summary>
    /// The private constructor leaves the static method as the only way to use this class.
    /// </summary>
    private StreamingParametersFactory() { }

    public static StreamingParameters GetStreamingParametersOrDefault(OperationalMode operationalMode,
                                                                      RoutingScheme routingScheme,
                                                                      bool isFrameRateDecimationEnabled,
                                                                      bool isMaster,
                                                                      bool reduceOverInternetOptimizations) {
      bool? enableFrameDecimation = null;
      bool? isVariableFrameRate = null;
      bool? enableByteLowering = null;
      EncodingQualityLevel? encodingQualityLevel = null;

      var isSetByDefault = false;

      switch (operationalMode) {
        case OperationalMode.Naive:
          // Naive mode sets only byte lowering, and only with decimation enabled and either
          // non-Ethernet routing or the master role; for example Ethernet with isMaster false
          // yields null.
          if (isFrameRateDecimationEnabled && (routingScheme != RoutingScheme.Ethernet || isMaster)) {
            enableByteLowering = isSetByDefault = true;
          }
          break;
        case OperationalMode.Contend:
        case OperationalMode.XpressApp:
          isVariableFrameRate = enableFrameDecimation = isSetByDefault = true;
          // With reduceOverInternetOptimizations true, byte lowering and quality stay null, so the
          // result carries only variable frame rate and frame decimation.
          if (!reduceOverInternetOptimizations) {
            enableByteLowering = true;
            encodingQualityLevel = EncodingQualityLevel.Sharp;
          }
          break;
      }
      // isSetByDefault records whether any mode branch applied; other modes fall through the
      // switch and get null.
      if (isSetByDefault) {
        return new StreamingParameters(encodingQualityLevel, isVariableFrameRate, enableByteLowering,
                                       enableFrameDecimation);
      }
      return null;
    }
  }
}
