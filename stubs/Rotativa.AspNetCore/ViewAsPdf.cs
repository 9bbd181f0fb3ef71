// Stand-in for the Rotativa.AspNetCore package, which no registry here serves. ViewAsPdf
// renders the action's view with its model and hands the HTML to wkhtmltopdf (Debian's
// package: the folder that RotativaConfiguration.Setup names, else the one on PATH).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;

namespace Rotativa.AspNetCore
{
    public static class RotativaConfiguration
    {
        internal static string ToolPath { get; private set; } = "wkhtmltopdf";

        public static void Setup(string wwwroot, string wkhtmltopdfRelativePath = "Rotativa")
        {
            var local = Path.Combine(wwwroot ?? "", wkhtmltopdfRelativePath, "wkhtmltopdf");
            ToolPath = File.Exists(local) ? local : "wkhtmltopdf";
        }
    }

    public class ViewAsPdf : ActionResult
    {
        public object Model { get; set; }
        public Options.Orientation PageOrientation { get; set; }
        public Options.Size PageSize { get; set; }
        public Options.Margins PageMargins { get; set; }
        public string CustomSwitches { get; set; }

        public override async Task ExecuteResultAsync(ActionContext context)
        {
            var html = await RenderView(context);
            var m = PageMargins;
            var start = new ProcessStartInfo(RotativaConfiguration.ToolPath,
                $"-q --encoding utf-8 -s {PageSize} -O {PageOrientation} -T {m.Top} -R {m.Right} -B {m.Bottom} -L {m.Left} {CustomSwitches} - -")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.Environment["QT_QPA_PLATFORM"] = "offscreen";
            using var tool = Process.Start(start);
            var pdf = new MemoryStream();
            var copy = tool.StandardOutput.BaseStream.CopyToAsync(pdf);
            var errors = tool.StandardError.ReadToEndAsync();
            await tool.StandardInput.WriteAsync(html);
            tool.StandardInput.Close();
            await copy;
            await tool.WaitForExitAsync();
            if (pdf.Length == 0)
                throw new InvalidOperationException("wkhtmltopdf made no PDF: " + await errors);
            context.HttpContext.Response.ContentType = "application/pdf";
            pdf.Position = 0;
            await pdf.CopyToAsync(context.HttpContext.Response.Body);
        }

        private async Task<string> RenderView(ActionContext context)
        {
            var services = context.HttpContext.RequestServices;
            var engine = services.GetRequiredService<ICompositeViewEngine>();
            // The view is always the action's own. This stub has no ViewName property or
            // constructor, unlike Rotativa's ViewAsPdf, which can take a view name.
            var name = context.RouteData.Values["action"]?.ToString();
            var found = engine.FindView(context, name, false);
            if (!found.Success)
                throw new InvalidOperationException("View not found: " + name);
            var viewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), context.ModelState) { Model = Model };
            var tempData = services.GetRequiredService<ITempDataDictionaryFactory>().GetTempData(context.HttpContext);
            using var writer = new StringWriter();
            await found.View.RenderAsync(new ViewContext(context, found.View, viewData, tempData, writer, new HtmlHelperOptions()));
            return writer.ToString();
        }
    }
}

namespace Rotativa.AspNetCore.Options
{
    public enum Orientation { Landscape, Portrait }

    /// <summary>
    /// Only A4 is defined in this stub. Rotativa's Size enum also offers other paper sizes, such as
    /// Letter.
    /// </summary>
    public enum Size { A4 }

    public class Margins
    {
        public Margins(int top, int right, int bottom, int left)
        {
            Top = top;
            Right = right;
            Bottom = bottom;
            Left = left;
        }

        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
        public int Left { get; }
    }
}
