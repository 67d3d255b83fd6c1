/*
 * Contract for reading the information and settings shared by both device roles and for being
 * notified when they change. CommonSettingsChanged and CommonSettingsChangedAutonomously are
 * separate events. It also has a statistics event and two calls that create secure link and secure
 * session errors.
 */
using AppAndDevice;

using AudioSettings = Solnerel.Types.CommonSettings.AudioSettings;
using ChannelSpeakersSelection = Solnerel.Types.CommonSettings.ChannelSpeakersSelection;

using Solnerel.Types;

using System;

namespace Solnerel.ServiceInterface
{
    public interface IWebControllerCommon
    {
        event EventHandler<EventArgs<CommonInformation>> CommonInformationChanged;

        event EventHandler<EventArgs<CommonSettings>> CommonSettingsChangedAutonomously;

        event EventHandler<EventArgs<CommonSettings>> CommonSettingsChanged;

        event EventHandler<EventArgs<StatisticSample>> StatisticsCreated;

        CommonInformation GetCommonInformationClone();

        CommonSettings GetCommonSettingsClone();

        void CreateSecureLinkError();

        void CreateSecureSessionError();
    }
}
