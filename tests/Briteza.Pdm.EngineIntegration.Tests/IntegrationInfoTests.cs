using Briteza.Pdm.EngineIntegration;
using Xunit;

public class IntegrationInfoTests
{
    [Fact]
    public void SupportFollowsAppTypeAndShippedConfiguration()
    {
        Assert.True(IntegrationInfo.IsSupportIntegration("JS-100.dwg.2", "Extract"));
        // Acupoint files are signable by type but not authorised for integration.
        Assert.False(IntegrationInfo.IsSupportIntegration("a.acp", "Signature"));
        // PDF extraction is built in but switched off for .pdf in FileTypeCfg.json.
        Assert.False(IntegrationInfo.IsSupportIntegration("a.pdf", "Extract"));
        Assert.True(IntegrationInfo.IsSupportIntegration("a.pdf", ""));
    }
}
