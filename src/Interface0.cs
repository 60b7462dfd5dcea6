/*
 * Declares the platform services that shared code reaches through DependencyService.Get:
 * permission checks paired with permission requests, haptics, notification alerts, opening
 * settings and an installed-app check. PermissionLocation returns a status string that Location
 * reads, where "x" means refused and "w" is read again on later calls.
 */
namespace Local
{
    /// <summary>
    /// The phone's own services, reached through DependencyService; each platform project
    /// registers its implementation.
    /// </summary>
    public interface Interface0
    {
        bool ActionMode();
        void GoSettings();
        void Haptic(string Type, string Strength);
        bool MiscChkApp(string App0);
        void NotificationAlert(string OnOffF);
        void NotificationInit();
        bool PermissionCameraChk();
        void PermissionCameraReq();
        bool PermissionChk(byte[] ModeF);
        bool PermissionContactChk();
        void PermissionContactReq();
        string PermissionLocation();
        bool PermissionLocationChk();
        void PermissionLocationReq();
        bool PermissionMicrophoneChk();
        void PermissionMicrophoneReq();
        bool PermissionNotificationChk();
        void PermissionNotificationReq();
    }
}
