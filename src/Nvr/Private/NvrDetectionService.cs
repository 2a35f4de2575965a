using System;
using System.Collections.Generic;
using Telvonex.Core.Logging;
using System.Text.RegularExpressions;

namespace CA.Core.Nvr.Private;

/// <summary>
/// Lazily builds NvrInformation once, on first property access, from OEM strings and WMI product
/// data, then caches it for the lifetime of the service.
/// </summary>
internal class NvrDetectionService : INvrDetectionService
{
    private const string TelvonexCommunicationsVendor = "Telvonex Communications";

    // Hold a reference to the model for the current machine.
    // The reference identifies whether the machine is an NVR or not.
    private readonly IModelAccess modelAccess;
    private readonly IDeviceAccess deviceAccess;
    private readonly INvrDecoder nvrDecoder;
    private NvrInformation nvrInformation;
    private readonly object syncRoot = new object();

    public NvrDetectionService(IModelAccess modelAccess, IDeviceAccess deviceAccess, INvrDecoder nvrDecoder)
    {
        this.modelAccess = modelAccess;
        this.deviceAccess = deviceAccess;
        this.nvrDecoder = nvrDecoder;
    }

    public bool IsTelvonexNvr
    {
        get
        {
            // Need to call this one first to initialize the NvrInformation object
            // Lock is inside the method
            InitializeNvrInformation();
            // Now it is safe to read it in another thread.
            return nvrInformation.IsTelvonexNvr;
        }
    }

    public string? Serial
    {
        get
        {
            // Need to call this one first to initialize the NvrInformation object
            // Lock is inside the method
            InitializeNvrInformation();
            // Now it is safe to read it in another thread.
            return nvrInformation.Serial;
        }
    }

    public string Name
    {
        get
        {
            // Need to call this one first to initialize the NvrInformation object
            // Lock is inside the method
            InitializeNvrInformation();
            // Now it is safe to read it in another thread.
            return nvrInformation.Name;
        }
    }

    public string? Vendor
    {
        get
        {
            // Need to call this one first to initialize the NvrInformation object
            // Lock is inside the method
            InitializeNvrInformation();
            // Now it is safe to read it in another thread.
            return nvrInformation.Vendor;
        }
    }

    public string? Model
    {
        get
        {
            // Need to call this one first to initialize the NvrInformation object
            // Lock is inside the method
            InitializeNvrInformation();
            // Now it is safe to read it in another thread.
            return nvrInformation.Model;
        }
    }

    public NvrInformation? NvrInformation
    {
        get
        {
            // Need to call this one first to initialize the NvrInformation object
            // Lock is inside the method
            InitializeNvrInformation();
            // Now it is safe to read it in another thread.
            return nvrInformation;
        }
    }

    private void InitializeNvrInformation()
    {
        // The lock serialises the first WMI read so concurrent callers do not query twice; after
        // that the early return keeps later calls cheap.
        lock (syncRoot)
        {
            // The cached result is never refreshed, even if it was built from empty WMI data.
            if (nvrInformation != null)
                return;

            var oemStringsContainer = modelAccess.ReadOemString();
            var computerSystemProductInfo = deviceAccess.ReadDeviceInformation();
            nvrInformation = CreateNvrInformation(oemStringsContainer, computerSystemProductInfo);
        }
    }

    /// <summary>
    /// OEM fields are used only when the OEM vendor matches; otherwise name and vendor come from
    /// the product info and model is empty.
    /// </summary>
    private NvrInformation CreateNvrInformation(OemStringsContainer oemStringsContainer, ComputerSystemProductInfo computerSystemProductInfo)
    {
        // Initialize variables that should be set if data id Oem data
        string model = null;
        string name = null;
        string vendor = null;

        if (HasOemData(oemStringsContainer.OemString))
        {
            model = GetModelFromOemString(oemStringsContainer);
            name = GetNameFromOemString(oemStringsContainer);
            vendor = GetVendorFromOemString(oemStringsContainer);
            Log.Debug($"Oem data parsed. Model: {model}, Name: {name}, Vendor: {vendor}");
        }

        // Ordinal case-insensitive match; "telvonex communications" also counts, while a missing tag
        // gives an empty vendor and false.
        var isTelvonexNvr = vendor != null && vendor.Equals(TelvonexCommunicationsVendor, StringComparison.OrdinalIgnoreCase);

        // Create result
        return new NvrInformation(
            isTelvonexNvr ? model : string.Empty,
            computerSystemProductInfo.IdentifyingNumber,
            isTelvonexNvr ? name : computerSystemProductInfo.Name,
            isTelvonexNvr ? vendor : computerSystemProductInfo.Vendor,
            isTelvonexNvr);
    }

    private static string GetVendorFromOemString(OemStringsContainer oemStringsContainer)
    {
        // Takes the bracket contents after "8[", e.g. "8[Acme]" yields "Acme". A digit before the
        // tag number is ruled out, so "18[x]" does not match.
        return GetValueFromOemString(oemStringsContainer, @"(?<!\d)8\[(.*?)\]");
    }

    private static string GetNameFromOemString(OemStringsContainer oemStringsContainer)
    {
        return GetValueFromOemString(oemStringsContainer, @"(?<!\d)9\[(.*?)\]");
    }

    /// <summary>
    /// A regex timeout becomes an empty string, which treats the field as absent.
    /// </summary>
    private static string GetValueFromOemString(OemStringsContainer oemStringsContainer, string expression)
    {
        try
        {
            return RegExMatchExpression(oemStringsContainer.OemString, expression);
        }
        catch (RegexMatchTimeoutException e)
        {
            Log.Warn("Time-out occurred when parsing OEM data {0}", e);
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the first group of the first matching string in list order; later matches are
    /// ignored.
    /// </summary>
    private static string RegExMatchExpression(IEnumerable<string> oemStringList, string expression)
    {
        foreach (var oemString in oemStringList)
        {
            // Ignore null references.
            if (oemString != null)
            {
                var match = Regex.Match(oemString, expression);

                if (match.Success)
                {
                    // Retrieve first group in match.
                    return match.Groups[1].Value;
                }
            }
        }

        return string.Empty;
    }

    private static bool HasOemData(IList<string> oemStrings)
    {
        return oemStrings != null && (oemStrings.Count >= 1);
    }

    private string GetModelFromOemString(OemStringsContainer oemStringsContainer)
    {
        // Field 12 holds a Base64 model name; an empty field skips decoding and gives an empty
        // model.
        var encodedNvrModel = GetValueFromOemString(oemStringsContainer, @"(?<!\d)12\[(.*?)\]");

        if (!string.IsNullOrEmpty(encodedNvrModel))
        {
            return nvrDecoder.DecodeNvrString(encodedNvrModel);
        }

        return string.Empty;
    }
}
