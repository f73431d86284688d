/*
 * Keeps the user's last known location and place name as observable values and persists them
 * through the SharedConstants location snapshot. The constructor seeds the name and timestamp from
 * the saved snapshot, then asynchronously fetches authorization and syncs the background policy.
 * requestFreshLocation reuses a fix under 30 s old; otherwise it queries a one-shot Geolocator and
 * falls back to a fix under 10 minutes old. When authorization is authorizedAlways and the
 * location permission's access level is always, the policy subscribes to the movement monitor, and
 * refreshCacheIfNeeded runs throttled refreshes. refreshTask and refreshCancel are changed inside
 * main-queue blocks.
 */
using Acheron;
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;

namespace IxvoTia;

/// <summary>Location services — Windows.Devices.Geolocation.Geolocator.
/// </summary>
public class LocationObserver
{
    public enum Authorization
    {
        notDetermined,
        restricted,
        denied,
        authorizedAlways,
        authorizedWhenInUse,
    }

    public enum CacheRefreshReason
    {
        appBecameActive,
        authorizationChanged,
        policyBecameEligible,
    }

    public readonly Published<Authorization?> locationStatusFlow = new(null);
    public readonly Published<Geocoordinate?> lastLocationFlow = new(null);
    public readonly Published<string?> currentLocationNameFlow = new(null);
    public readonly Published<Date?> locationUpdateTimestampFlow = new(null);

    public Authorization? locationStatus { get => locationStatusFlow.value; set => locationStatusFlow.value = value; }
    public Geocoordinate? lastLocation { get => lastLocationFlow.value; set => lastLocationFlow.value = value; }
    public string? currentLocationName { get => currentLocationNameFlow.value; set => currentLocationNameFlow.value = value; }
    public Date? locationUpdateTimestamp { get => locationUpdateTimestampFlow.value; set => locationUpdateTimestampFlow.value = value; }

    /// <summary>
    /// PositionChanged fires after the device moves about 500 m, at an accuracy of about 100 m.
    /// These fixes feed didUpdateLocation.
    /// </summary>
    private readonly Geolocator monitor = new()
    {
        MovementThreshold = 500,
        DesiredAccuracyInMeters = 100,
    };

    /// <summary>
    /// Non-null while a background refresh runs. A second refreshCacheIfNeeded returns instead of
    /// starting another.
    /// </summary>
    private Task? refreshTask;

    private CancellationTokenSource? refreshCancel;

    /// <summary>
    /// Time of the last started refresh, used for the 30 s throttle whether or not that refresh
    /// succeeded.
    /// </summary>
    private Date? lastRefreshAttemptAt;

    private bool isMonitoringSignificantChanges;

    private bool isBackgroundCachePolicyActive;

    /// <summary>
    /// All windows below are in seconds. This one is the age up to which lastLocation is returned
    /// without querying the device.
    /// </summary>
    private const double immediateLocationReuseWindow = 30.0;

    /// <summary>
    /// A persisted snapshot younger than this suppresses a refresh, except when the policy has just
    /// become eligible.
    /// </summary>
    private const double sharedCacheFreshnessWindow = 300.0;

    /// <summary>
    /// Maximum age for the fallback fix and for monitor updates. For example, a 700 s old update is
    /// dropped.
    /// </summary>
    private const double fallbackLocationMaxAge = 600.0;

    private const double minimumRefreshInterval = 30.0;

    public LocationObserver()
    {
        var cached = SharedConstants.readLocationSnapshot();
        if (cached is not null)
        {
            currentLocationName = cached.locationName;
            locationUpdateTimestamp = cached.timestamp;
        }
        DispatchQueue.main.async(async () =>
        {
            var status = await getAuthorization();
            locationStatus = status;
            syncBackgroundCachePolicy();
        });
    }

    /// <summary>Request location permission. Call when you want to use location.</summary>
    public void requestLocation()
    {
        DispatchQueue.main.async(async () =>
        {
            var status = await getAuthorization();
            locationManagerDidChangeAuthorization(status);
        });
    }

    /// <summary>
    /// The policy is re-synced on every call, but a refresh is requested only when the status
    /// actually changed.
    /// </summary>
    private void locationManagerDidChangeAuthorization(Authorization status)
    {
        Authorization? previousStatus = locationStatus;
        locationStatus = status;
        syncBackgroundCachePolicy();
        if (previousStatus != status)
        {
            refreshCacheIfNeeded(reason: CacheRefreshReason.authorizationChanged);
        }
    }

    private void didUpdateLocation(Geoposition position)
    {
        Geocoordinate location = position.Coordinate;
        if (!isRecent(location: location, maxAge: fallbackLocationMaxAge))
        {
            return;
        }
        DispatchQueue.main.async(() =>
        {
            store(location: location, reverseGeocode: true);
            AppleEventsObserver.shared.locationChanged(location);
        });
    }

    /// <summary>
    /// Allowed maps to authorizedAlways, Denied to denied, anything else to notDetermined, and a
    /// thrown exception to restricted. authorizedWhenInUse is never produced here.
    /// </summary>
    private static async Task<Authorization> getAuthorization()
    {
        try
        {
            var status = await Geolocator.RequestAccessAsync();
            return status switch
            {
                GeolocationAccessStatus.Allowed => Authorization.authorizedAlways,
                GeolocationAccessStatus.Denied => Authorization.denied,
                _ => Authorization.notDetermined,
            };
        }
        catch (Exception)
        {
            return Authorization.restricted;
        }
    }

    /// <summary>
    /// Fetch the user's current location.
    /// </summary>
    public async Task<Geocoordinate?> requestFreshLocation(double timeout = 10)
    {
        // A fix under 30 s old is returned at once. Storing it again clears the name only when no
        // name is known yet.
        if (lastLocation is { } cached && isRecent(location: cached, maxAge: immediateLocationReuseWindow))
        {
            DispatchQueue.main.async(() => store(location: cached, reverseGeocode: currentLocationName is null));
            return cached;
        }
        // Without authorizedAlways this returns null directly, without trying the fallback.
        if (locationStatus != Authorization.authorizedAlways)
        {
            return null;
        }
        Geocoordinate? location;
        try
        {
            var geolocator = new Geolocator
            {
                DesiredAccuracyInMeters = 100
            };
            // The first TimeSpan lets the system answer with a fix up to 60 s old. The second
            // bounds the wait to `timeout` seconds.
            var position = await geolocator.GetGeopositionAsync(
                TimeSpan.FromSeconds(60),
                TimeSpan.FromSeconds(timeout));
            location = position.Coordinate;
        }
        catch (UnauthorizedAccessException)
        {
            location = null;
            // Access was refused, so authorization is re-read on the main queue. This may update
            // locationStatus and the background policy.
            requestLocation();
        }
        catch (Exception)
        {
            location = null;
        }
        if (location is not null)
        {
            DispatchQueue.main.async(() => store(location: location, reverseGeocode: true));
            return location;
        }
        var fallback = fallbackLocation();
        if (fallback is not null)
        {
            DispatchQueue.main.async(() => store(location: fallback, reverseGeocode: currentLocationName is null));
        }
        return fallback;
    }

    /// <summary>
    /// The guards run in order: policy eligible, no refresh in flight, snapshot older than 300 s
    /// (skipped for policyBecameEligible), and last attempt over 30 s ago. For example, a 400 s old
    /// snapshot with an attempt 10 s ago still returns.
    /// </summary>
    public void refreshCacheIfNeeded(CacheRefreshReason reason)
    {
        DispatchQueue.main.async(() =>
        {
            if (!shouldMaintainBackgroundCache)
            {
                return;
            }
            if (refreshTask is not null)
            {
                return;
            }
            Date now = new();
            if (reason != CacheRefreshReason.policyBecameEligible)
            {
                var snapshot = SharedConstants.readLocationSnapshot();
                if (snapshot is not null && now.timeIntervalSince(snapshot.timestamp) < sharedCacheFreshnessWindow)
                {
                    return;
                }
            }
            if (lastRefreshAttemptAt is { } lastAt && now.timeIntervalSince(lastAt) < minimumRefreshInterval)
            {
                return;
            }
            // The attempt time is recorded before the fetch, so a failed fetch still throttles the
            // next call.
            lastRefreshAttemptAt = now;
            var cancel = new CancellationTokenSource();
            refreshCancel = cancel;
            refreshTask = perform();
            async Task perform()
            {
                try
                {
                    await requestFreshLocation(timeout: 10);
                }
                catch (Exception)
                { }
                // A cancelled run leaves the fields alone. syncBackgroundCachePolicy has already
                // cleared them, and a newer refresh may own them by now.
                if (!cancel.IsCancellationRequested)
                {
                    DispatchQueue.main.async(() =>
                    {
                        refreshTask = null;
                        refreshCancel = null;
                    });
                }
            }
        });
    }

    /// <summary>
    /// Turn the background cache (significant-change monitoring) on or off.
    /// </summary>
    public void syncBackgroundCachePolicy()
    {
        DispatchQueue.main.async(() =>
        {
            bool shouldResume = shouldMaintainBackgroundCache;
            // True only on the transition from inactive to active, so the eligibility refresh runs
            // once per transition.
            bool didBecomeEligible = shouldResume && !isBackgroundCachePolicyActive;
            isBackgroundCachePolicyActive = shouldResume;
            if (shouldResume)
            {
                // The flag keeps the handler from being attached twice.
                if (!isMonitoringSignificantChanges)
                {
                    monitor.PositionChanged += onPositionChanged;
                    isMonitoringSignificantChanges = true;
                }
                if (didBecomeEligible)
                {
                    refreshCacheIfNeeded(reason: CacheRefreshReason.policyBecameEligible);
                }
            }
            else
            {
                if (isMonitoringSignificantChanges)
                {
                    monitor.PositionChanged -= onPositionChanged;
                    isMonitoringSignificantChanges = false;
                }
                // Turning the policy off cancels any in-flight refresh and clears its bookkeeping,
                // so a later refresh can start.
                refreshCancel?.Cancel();
                refreshCancel = null;
                refreshTask = null;
            }
        });
    }

    private void onPositionChanged(Geolocator sender, PositionChangedEventArgs args)
    {
        didUpdateLocation(args.Position);
    }

    private bool shouldMaintainBackgroundCache =>
        locationStatus == Authorization.authorizedAlways
        && PermissionType.location.accessLevel == AccessLevel.always;

    private Geocoordinate? fallbackLocation()
    {
        if (lastLocation is not { } location || !isRecent(location: location, maxAge: fallbackLocationMaxAge))
        {
            return null;
        }
        return location;
    }

    /// <summary>
    /// The age is measured from the fix's own timestamp, not from when it was received.
    /// </summary>
    private static bool isRecent(Geocoordinate location, double maxAge) =>
        (DateTimeOffset.UtcNow - location.Timestamp).TotalSeconds < maxAge;

    /// <summary>
    /// Store a location in memory and persist it to shared storage.
    /// </summary>
    private void store(Geocoordinate location, bool reverseGeocode)
    {
        // When reverseGeocode is true, the in-memory name is cleared and the snapshot is written
        // with a null name. Otherwise the current name is kept in both.
        string? existingLocationName = reverseGeocode ? null : currentLocationName;
        Date timestamp = Date.fromInstant(location.Timestamp);
        lastLocation = location;
        locationUpdateTimestamp = timestamp;
        if (reverseGeocode)
        {
            currentLocationName = null;
        }
        SharedConstants.writeLocationSnapshot(
            latitude: location.Point.Position.Latitude,
            longitude: location.Point.Position.Longitude,
            timestamp: timestamp,
            locationName: existingLocationName);
    }
}
