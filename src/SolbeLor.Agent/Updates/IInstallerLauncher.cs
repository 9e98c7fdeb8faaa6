/*
 * Contract for launching the installer at a path and returning the result.
 */
namespace SolbeLor.Agent.Updates;

public interface IInstallerLauncher
{
    UpdateApplyResult Launch(string installerPath);
}
