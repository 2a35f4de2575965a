/*
 * Reads an ACAP package from a path, a byte array or an embedded resource, and turns its
 * manifest.json or package.conf into an AcapApplicationInfo. Every entry point opens two
 * independent streams over the same bytes. The first is read as a plain tar archive, and if that
 * fails with AcapFileParseException the second is read as gzip-compressed tar. Tar entries are
 * scanned in order until one of the two metadata files is found: manifest.json is deserialized as
 * JSON, and package.conf is decoded as ASCII and handed to the injected parser. Library, IO and
 * argument errors are rewrapped as AcapFileParseException, so callers catch one type.
 */
namespace CA.Core.Acap.Private;

using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Telvonex.Core.Contracts;
using CA.Core.Acap.Constants;
using CA.Core.Acap.Private.JsonObjects;
using CA.Core.FileSystem;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

internal class AcapFileParser : IAcapFileParser
{
    /// <summary>
    /// Entry names are compared exactly, so a metadata file stored under a folder or with a path
    /// prefix is not recognised.
    /// </summary>
    private const string PackageConfFileName = "package.conf";
    private const string ManifestJsonFileName = "manifest.json";
    private readonly IFileReader fileReader;
    private readonly IPackageConfFileParser packageConfFileParser;
    private readonly IAssemblyResourceLoader assemblyResourceLoader;

    public AcapFileParser(IFileReader fileReader, IPackageConfFileParser packageConfFileParser, IAssemblyResourceLoader assemblyResourceLoader)
    {
        this.fileReader = fileReader;
        this.packageConfFileParser = packageConfFileParser;
        this.assemblyResourceLoader = assemblyResourceLoader;
    }

    /// <summary>
    /// Two streams are opened because the plain tar attempt may consume the first before failing,
    /// and the gzip retry must start from the beginning.
    /// </summary>
    public AcapApplicationInfo GetApplicationFileInfo(string filePath)
    {
        Parameter.RequiresNotNullOrWhiteSpace(filePath);
        using var fileStream1 = ReadFile(filePath);
        using var fileStream2 = ReadFile(filePath);
        return GetApplicationFileInfo(fileStream1, fileStream2);
    }

    public AcapApplicationInfo GetApplicationFileInfo(byte[] acapFileRawContent)
    {
        Parameter.RequiresNotNull(acapFileRawContent);
        using var stream1 = new MemoryStream(acapFileRawContent);
        using var stream2 = new MemoryStream(acapFileRawContent);
        return GetApplicationFileInfo(stream1, stream2);
    }

    /// <summary>
    /// Returns false when the type has no file for this architecture, for example LocalFile, whose
    /// only entry has a null file name. A true result can still carry version 0.0 when the
    /// package's version text does not parse.
    /// </summary>
    public bool TryGetBundledFileVersion(AcapType acapType, AcapArchitecture acapArchitecture, out Version result)
    {
        if (!AcapInfoFactory.TryGetFileName(acapType, acapArchitecture, out var acapFileName) ||
            string.IsNullOrWhiteSpace(acapFileName))
        {
            result = null;
            return false;
        }

        using var stream1 = assemblyResourceLoader.GetResourceStreamFromName(acapFileName);
        using var stream2 = assemblyResourceLoader.GetResourceStreamFromName(acapFileName);
        result = GetApplicationFileInfo(stream1, stream2).ApplicationVersion;
        return true;
    }

    /// <summary>
    /// Turning tar, gzip and range errors into AcapFileParseException is what lets the outer method
    /// fall back to gzip. A stream with neither metadata entry is reported as the same exception.
    /// </summary>
    internal AcapApplicationInfo GetApplicationInfoInternal(TarInputStream tarInputStream)
    {
        try
        {
            var info = ExtractAcapFileInfo(tarInputStream);
            if (info != null)
            {
                return info;
            }
        }
        catch (TarException te)
        {
            throw new AcapFileParseException(te.Message, te);
        }
        catch (GZipException gze)
        {
            throw new AcapFileParseException(gze.Message, gze);
        }
        catch (ArgumentOutOfRangeException aoe)
        {
            throw new AcapFileParseException(aoe.Message, aoe);
        }

        throw new AcapFileParseException(string.Format(
            CultureInfo.InvariantCulture,
            "TarEntry named {0} not found in stream",
            PackageConfFileName));
    }

    /// <summary>
    /// Plain tar is tried before gzip. If the gzip attempt also fails, its exception propagates to
    /// the caller.
    /// </summary>
    private AcapApplicationInfo GetApplicationFileInfo(Stream fileStream1, Stream fileStream2)
    {
        TarInputStream tarInputStream = null;
        GZipInputStream gzipInputStream = null;
        var encoding = new UTF8Encoding(false);
        try
        {
            tarInputStream = new TarInputStream(fileStream1, encoding);
            return GetApplicationInfoInternal(tarInputStream);
        }
        catch (AcapFileParseException)
        {
            gzipInputStream = new GZipInputStream(fileStream2);
            tarInputStream = new TarInputStream(gzipInputStream, encoding);
            return GetApplicationInfoInternal(tarInputStream);
        }
        finally
        {
            tarInputStream?.Close();
            gzipInputStream?.Close();
        }
    }

    AcapApplicationInfo ExtractAcapFileInfo(TarInputStream tarInputStream)
    {
        // Whichever of manifest.json or package.conf comes first in the archive decides the
        // result, and later entries are never read.
        var nextFile = tarInputStream.GetNextEntry();
        while (nextFile != null)
        {
            switch (nextFile.Name)
            {
                case ManifestJsonFileName:
                    var manifestJson = ReadContents(tarInputStream, nextFile);
                    return ExtractManifestAppInfo(manifestJson);
                case PackageConfFileName:
                    var packageConf = ReadContents(tarInputStream, nextFile);
                    return ExtractPackageConfAppInfo(packageConf);
            }
            nextFile = tarInputStream.GetNextEntry();
        }

        return null;
    }

    byte[] ReadContents(TarInputStream tarInputStream, TarEntry tarEntry)
    {
        // Sizes outside the range from zero to Array.MaxLength are rejected before reading, since
        // the bytes must fit in one array.
        if (tarEntry.Size < 0 || tarEntry.Size > Array.MaxLength)
        {
            throw new AcapFileParseException(string.Format(
                CultureInfo.InvariantCulture,
                "TarEntry named {0} has invalid size {1}",
                tarEntry.Name,
                tarEntry.Size));
        }

        using var contents = new MemoryStream();
        // The tar stream yields only the current entry's data, so this copy stops at the end of
        // the entry.
        tarInputStream.CopyTo(contents);
        return contents.ToArray();
    }

    PackageConfAcapApplicationInfo ExtractPackageConfAppInfo(byte[] file)
    {
        string contents;
        try
        {
            contents = Encoding.ASCII.GetString(file);
        }
        catch (DecoderFallbackException e)
        {
            throw new AcapFileParseException(e.Message, e);
        }

        return packageConfFileParser.Parse(contents);
    }

    AcapApplicationInfo ExtractManifestAppInfo(byte[] file)
    {
        var json = Encoding.UTF8.GetString(file);
        JsonSerializerOptions options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
        // Names are matched case-insensitively. Missing sections give nulls, which reach the
        // ManifestAcapApplicationInfo checks and so become a parse error.
        var content = JsonSerializer.Deserialize<AppInfo>(json, options);
        try
        {
            // Arguments are positional: the manifest's architecture fills appType, its friendly
            // name fills packageName, and only the first httpConfig entry's cgi paths are kept.
            return new ManifestAcapApplicationInfo(
                content?.AcapPackageConf?.AcapSetup?.AppName,
                content?.AcapPackageConf?.AcapSetup?.Architecture,
                content?.AcapPackageConf?.AcapSetup?.FriendlyName,
                content?.AcapPackageConf?.AcapSetup?.ApplicationId, content?.AcapPackageConf?.AcapSetup?.Version,
                content?.AcapPackageConf?.AcapConfiguration?.HttpConfig?.FirstOrDefault()?.HttpCgiPaths);
        }
        catch (Exception e) when (e.GetType().FullName == "Telvonex.Core.Contracts.ParameterException")
        {
            // Matching on the full type name rewraps only that exception type; any other exception
            // from the constructor passes through unchanged.
            throw new AcapFileParseException(e.Message, e);
        }
    }

    private FileStream ReadFile(string filePath)
    {
        try
        {
            return fileReader.ReadFile(filePath);
        }
        catch (IOException ioe)
        {
            // File access failures become parse errors, so callers of the public methods handle a
            // single exception type.
            throw new AcapFileParseException(ioe.Message, ioe);
        }
        catch (UnauthorizedAccessException uae)
        {
            throw new AcapFileParseException(uae.Message, uae);
        }
    }
}
