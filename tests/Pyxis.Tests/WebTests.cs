/*
 * Tests the Alpaca web pages with bUnit against a simulated rotator running as its own process.
 * Each device test starts a Simulator for one model and transport and registers rotator 0 in the
 * static PyxisManager. It then renders a page, sends it change and click events, and checks both
 * the markup and the rotator object the manager holds. PyxisManager is static, so rotator 0 is
 * shared between tests: each test sets it up again and ends by disconnecting, through the page or
 * by setting Connected to false, before the using block kills the simulator. Toasts are read from
 * one BlazoredToasts component, and navigation is read from the NavigationManager's Uri.
 */
using System;
using System.Threading.Tasks;
using AngleSharp.Dom;
using Blazored.Toast;
using Bunit;
using Jalrobex.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Pyxis.Alpaca.Data;
using Pyxis.Alpaca.Layout;
using Pyxis.Alpaca.Pages;
using Pyxis.DeviceManager;
using Xunit;

/// <summary>
/// xUnit creates a new instance for each test, so every test gets its own bUnit renderer, service
/// collection and toast host from this constructor.
/// </summary>
public class WebTests : BunitContext
{
    /// <summary>
    /// Upper bound for WaitForAssertion, which re-runs its assertion after each render until it
    /// passes, because the device is polled asynchronously.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Rendered once so that toasts raised by any page rendered later appear in its markup.
    /// </summary>
    private readonly IRenderedComponent<BlazoredToasts> toasts;

    public WebTests()
    {
        // The services are registered before the first Render, because bUnit builds the service
        // provider when it first renders.
        Services.AddBlazoredToast();
        Services.AddScoped<MenuRefreshService>();
        toasts = Render<BlazoredToasts>();
    }

    private static Task Click(IElement element) => element.ClickAsync(new MouseEventArgs());

    /// <summary>
    /// The Value is what the input's onchange handler receives, such as the string "100" for a
    /// number box or true for a checkbox.
    /// </summary>
    private static Task Change(IElement element, object value) => element.ChangeAsync(new ChangeEventArgs { Value = value });

    private string Address => Services.GetRequiredService<NavigationManager>().Uri;

    [Fact]
    public async Task SettingsPageFindsTheG3ConnectsDisconnectsAndOpensItsSetup()
    {
        using (new Simulator("--model G3 --tcp"))
        {
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Ethernet, "");
            var page = Render<PyxisSettings>(p => p.Add(c => c.Index, 0));
            await Change(page.Find("input[value=PyxisLE]"), "PyxisLE");
            await Change(page.Find("input[value=Ethernet]"), "Ethernet");
            // The first button toggles the connection: a red circle is expected after this click
            // and a gray one after the second click.
            await Click(page.Find("button"));
            page.WaitForAssertion(() => Assert.Contains("background-color:red", page.Find("#circle").GetAttribute("style")), Patience);
            Assert.Equal("127.0.0.1", PyxisManager.GetRotator(0).ConnectionString);
            await Click(page.Find("button.button-140"));
            Assert.EndsWith("/pyxisg3/0", Address);
            await Click(page.Find("button"));
            page.WaitForAssertion(() => Assert.Contains("background-color:gray", page.Find("#circle").GetAttribute("style")), Patience);
        }
    }

    [Fact]
    public async Task ControlPageMovesSyncsHaltsHomesAndParks()
    {
        using (new Simulator("--model G3 --tcp"))
        {
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Ethernet, "127.0.0.1");
            var page = Render<RotatorControl>(p => p.Add(c => c.Index, 0));
            // Sky reads the first red-on-black span and Raw reads the second; the sync further
            // down changes only the first span.
            string Sky() => page.FindAll("span[style*='black;color:red']")[0].TextContent;
            string Raw() => page.FindAll("span[style*='black;color:red']")[1].TextContent;

            await Click(page.Find("button"));
            page.WaitForAssertion(() => Assert.Equal("Disconnect", page.Find("button").TextContent), Patience);
            page.WaitForAssertion(() => Assert.False(page.Find("button").HasAttribute("disabled")), Patience);
            // Waits until a position in the three-digits-dot-three-digits format appears.
            page.WaitForAssertion(() => Assert.Matches(@"^\d{3}\.\d{3}$", Raw()), Patience);
            // After #reset, a move to 100 shows the same value in both spans.
            await Click(page.Find("#reset"));
            await Change(page.Find("#absmove"), "100");
            await Click(page.Find("#move"));
            page.WaitForAssertion(() => Assert.Equal("100.000", Raw()), Patience);
            Assert.Equal("100.000", Sky());
            await Change(page.Find("#absmove"), "30");
            // Sync sets only Sky to 30 while Raw stays at 100, which leaves an offset of -70.
            await Click(page.Find("#sync"));
            Assert.Equal("030.000", Sky());
            // Moving out steps by 15 in both values: Sky goes from 030 to 045 and Raw from 100 to
            // 115.
            await Click(page.Find("#move_out"));
            page.WaitForAssertion(() => Assert.Equal("045.000", Sky()), Patience);
            Assert.Equal("115.000", Raw());
            await Click(page.Find("#move_in"));
            page.WaitForAssertion(() => Assert.Equal("100.000", Raw()), Patience);
            await Change(page.Find("#absmove"), "300");
            await Click(page.Find("#move"));
            // Halt comes right after the move to 300 without waiting, so the rotator stops before
            // it gets there.
            await Click(page.Find("#halt"));
            Assert.False(PyxisManager.GetRotator(0).IsMoving);
            Assert.NotEqual("300.000", Sky());
            await Click(page.Find("#homeorsync"));
            page.WaitForAssertion(() => Assert.Equal("000.000", Raw()), Patience);
            ((Jalrobex.Pyxis.G3.Rotator)PyxisManager.GetRotator(0)).ParkPosition = 200;
            // ParkPosition was set to 200 directly on the G3 object, so parking ends at a Raw
            // value of 200.
            await Click(page.Find("#park"));
            page.WaitForAssertion(() => Assert.Equal("200.000", Raw()), Patience);
            await Click(page.Find("button"));
            page.WaitForAssertion(() => Assert.Equal("Connect", page.Find("button").TextContent), Patience);
        }
    }

    [Fact]
    public async Task G3PageShowsSavesAndResetsTheDeviceSettings()
    {
        using (new Simulator("--model G3 --tcp"))
        {
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Ethernet, "127.0.0.1");
            var page = Render<PyxisG3>(p => p.Add(c => c.RotatorID, 0));
            Assert.Contains("G3-2.1.0", page.Markup);
            Assert.Contains("4096", page.Markup);
            await Change(page.Find("#ledbrightness"), "70");
            await Change(page.Find("#backlashsteps"), "300");
            // The third button saves. Backlash 300 is outside 0–255, so a toast appears and the
            // whole save is rejected: LEDBrightness stays at 50 instead of 70.
            await Click(page.FindAll("button")[2]);
            Assert.Contains("Backlash Steps should be between 0 and 255", toasts.Markup);
            var rotator = (Jalrobex.Pyxis.G3.Rotator)PyxisManager.GetRotator(0);
            Assert.Equal(50, rotator.LEDBrightness);
            await Change(page.Find("#backlashsteps"), "20");
            await Click(page.FindAll("button")[2]);
            Assert.Equal(70, rotator.LEDBrightness);
            Assert.Equal(20, rotator.BacklashSteps);
            // A fresh render reads 70 back from the device, not from the first page's state.
            Assert.Equal("70", Render<PyxisG3>(p => p.Add(c => c.RotatorID, 0)).Find("#ledbrightness").GetAttribute("value"));
            // With the #reset checkbox on, button-140 restores the default brightness of 50 and
            // goes back to /settings/0.
            await Change(page.Find("#reset"), true);
            await Click(page.Find("button.button-140"));
            Assert.Equal(50, rotator.LEDBrightness);
            Assert.EndsWith("/settings/0", Address);
            rotator.Connected = false;
        }
    }

    [Fact]
    public async Task G1PageSavesTheStepTimeAndCancelGoesBack()
    {
        using (new Simulator("--model G1 --serial " + Simulator.Port))
        {
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Serial, Simulator.Port);
            var page = Render<PyxisG1>(p => p.Add(c => c.RotatorID, 0));
            Assert.Contains("Pyxis 2\"", page.Markup);
            // The second number input is the step time, the second button saves, and the first
            // button cancels.
            await Change(page.FindAll("input[type=number]")[1], "9");
            await Click(page.FindAll("button")[1]);
            Assert.Equal(9, ((Jalrobex.Pyxis.G1.Rotator)PyxisManager.GetRotator(0)).StepTime);
            await Click(page.FindAll("button")[0]);
            Assert.EndsWith("/settings/0", Address);
            PyxisManager.GetRotator(0).Connected = false;
        }
    }

    [Fact]
    public async Task LEPageSavesTheZeroOffsetInStepsAndResets()
    {
        using (new Simulator("--model LE --serial " + Simulator.Port + " --serial-number 4242"))
        {
            // For the LE type, the connection string is the serial number given to the simulator.
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.PyxisLE, "4242");
            var page = Render<PyxisLE>(p => p.Add(c => c.RotatorID, 0));
            Assert.Contains("4242", page.Markup);
            Assert.Contains("5760", page.Markup);
            // The 10 entered in the third number input is stored as 160 steps, a factor of 16,
            // which equals 5760/360.
            await Change(page.FindAll("input[type=number]")[2], "10");
            await Click(page.FindAll("button")[2]);
            var rotator = (Jalrobex.Pyxis.LE.Rotator)PyxisManager.GetRotator(0);
            Assert.Equal(160, rotator.ZeroOffset);
            await Change(page.Find("#reset"), true);
            await Click(page.Find("button.button-140"));
            Assert.Equal(0, rotator.ZeroOffset);
            Assert.EndsWith("/settings/0", Address);
            rotator.Connected = false;
        }
    }

    [Fact]
    public async Task AnUnknownRotatorNumberShowsAnErrorAndGoesHome()
    {
        // No simulator runs here and index 99 is never registered. The layout shows the "Key not
        // found" toast and navigation returns to the root.
        Render<MainLayout>(p => p.Add(l => l.Body, body =>
        {
            body.OpenComponent<PyxisSettings>(0);
            body.AddAttribute(1, nameof(PyxisSettings.Index), 99);
            body.CloseComponent();
        }));
        Assert.Contains("Key not found", toasts.Markup);
        Assert.Equal("http://localhost/", Address);
    }
}
