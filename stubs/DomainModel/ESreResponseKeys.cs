// Stand-in for the framework's ESreResponseKeys enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ESreResponseKeys
    {
        CURRENTPUPNAME,
        CURRENTTASK,
        DELETEDFILES,
        DELETEDFILESLIST,
        INFO,
        OPTIMIZATIONSAVAILABLE,
        OPTIMIZATIONSDONE,
        OPTIMIZATIONSDONELIST,
        RebootRequired,
        SCANNEDFILES,
        SCANNEDSPACE,
        SPACERECOVERED,
        SPACERECOVEREDLIST,
        SPYWAREFOUND,
        SPYWAREREMOVED,
        ScanName,
        ScanStage,
        StageStatus,
        TASKPERCENT,
        TOTALTASKPERCENT,
        Type,
        VIRUSFOUND,
        VIRUSREMOVED,
        fixParameter,
        ignoreParameter,
        remediation,
        scanType,
        scanandremediation,
    }
}
