/*
 * Holds two fixed tables of voice services, each pairing a service with labelled, coloured tags.
 * Both tables are built once, and every read hands out the same arrays.
 */
using Ixrelio.Common.Enums;
using System.Windows.Media;

public static class ServiceCatalog
{
    private static readonly ServiceGroup[] serviceGroups;
    private static readonly ServiceGroup[] extendedServiceGroups;

    public static ServiceGroup[] ServiceGroups
    {
        get
        {
            return serviceGroups;
        }
    }

    public static ServiceGroup[] ExtendedServiceGroups
    {
        get
        {
            return extendedServiceGroups;
        }
    }

    /// <summary>
    /// Runs once, on first access to either property, so the brushes are looked up by key at that
    /// moment.
    /// </summary>
    static ServiceCatalog()
    {
        // Each tag object is shared by every group that lists it, so the groups hold references to
        // the same instances. Most texts have the underscore form of the keys passed to
        // GetResource elsewhere, while win8+ and ru-RU are literal labels.
        ServiceItem online = new ServiceItem("_Service_Online", ResourceExtensions.GetResource<SolidColorBrush>("br_LogoBlue"));
        ServiceItem offline = new ServiceItem("_Service_Offline", ResourceExtensions.GetResource<SolidColorBrush>("br_Shared"));
        ServiceItem authorization = new ServiceItem("_Service_Authorize", ResourceExtensions.GetResource<SolidColorBrush>("br_LogoRed"));
        ServiceItem badQuality = new ServiceItem("_Service_BadQuality", ResourceExtensions.GetResource<SolidColorBrush>("br_LogoRed"));
        ServiceItem goodQuality = new ServiceItem("_Service_GoodQuality", ResourceExtensions.GetResource<SolidColorBrush>("br_LogoGreen"));
        ServiceItem install = new ServiceItem("_Service_Install", ResourceExtensions.GetResource<SolidColorBrush>("br_LogoGreen"));
        ServiceItem win81 = new ServiceItem("win8+", ResourceExtensions.GetResource<SolidColorBrush>("br_LogoRed"));
        ServiceItem rus = new ServiceItem("ru-RU", ResourceExtensions.GetResource<SolidColorBrush>("br_LogoBlue"));

        // Four groups: readers get them in this array order, and the tags within each group keep
        // their listed order.
        serviceGroups = new[]
        {
            new ServiceGroup(VoiceService.Google, new[]
            {
                online, goodQuality
            }),
            new ServiceGroup(VoiceService.Microsoft, new[]
            {
                online, goodQuality, win81, rus
            }),
            new ServiceGroup(VoiceService.Yandex, new[]
            {
                online, authorization
            }),
            new ServiceGroup(VoiceService.Offline, new[]
            {
                offline, install, badQuality
            })
        };

        // The extended table lists seven services with fewer tags each, and the Offline group
        // comes last in both tables.
        extendedServiceGroups = new[]
        {
            new ServiceGroup(VoiceService.Google, new[] { online }),
            new ServiceGroup(VoiceService.Microsoft, new[] { online, authorization }),
            new ServiceGroup(VoiceService.Amazon, new[] { online }),
            new ServiceGroup(VoiceService.IBM, new[] { online }),
            new ServiceGroup(VoiceService.Baidu, new[] { online }),
            new ServiceGroup(VoiceService.Azure, new[] { online, authorization }),
            new ServiceGroup(VoiceService.Offline, new[] { offline, install })
        };
    }
}
