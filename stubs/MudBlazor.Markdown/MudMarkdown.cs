// Stand-in for the MudBlazor.Markdown package: renders Markdown with Markdig into MudBlazor text, links and images.
using System.Windows.Input;
using Markdig;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace MudBlazor;

public class MudMarkdown : ComponentBase
{
    private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
    private int _seq;

    [Parameter] public string? Value { get; set; }
    [Parameter] public Typo ParagraphTypo { get; set; } = Typo.body1;
    [Parameter] public Color TextColor { get; set; } = Color.Default;
    [Parameter] public Func<Typo, Typo>? OverrideHeaderTypo { get; set; }
    [Parameter] public Func<LinkInline, string>? OverrideLinkUrl { get; set; }
    [Parameter] public ICommand? LinkCommand { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (string.IsNullOrEmpty(Value))
            return;

        _seq = 0;
        builder.OpenElement(_seq++, "div");
        builder.AddAttribute(_seq++, "class", "mud-markdown-body");
        RenderBlocks(builder, Markdown.Parse(Value, Pipeline));
        builder.CloseElement();
    }

    private void RenderBlocks(RenderTreeBuilder builder, ContainerBlock container)
    {
        foreach (var block in container)
        {
            switch (block)
            {
                case HeadingBlock heading:
                    var typo = (Typo)((int)Typo.h1 + Math.Clamp(heading.Level, 1, 6) - 1);
                    RenderText(builder, OverrideHeaderTypo?.Invoke(typo) ?? typo, heading.Inline);
                    break;
                case ParagraphBlock paragraph:
                    RenderText(builder, ParagraphTypo, paragraph.Inline);
                    break;
                case ListBlock list:
                    builder.OpenElement(_seq++, list.IsOrdered ? "ol" : "ul");
                    foreach (var item in list.OfType<ListItemBlock>())
                    {
                        builder.OpenElement(_seq++, "li");
                        RenderBlocks(builder, item);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    break;
                case QuoteBlock quote:
                    builder.OpenElement(_seq++, "blockquote");
                    RenderBlocks(builder, quote);
                    builder.CloseElement();
                    break;
                default:
                    // Blocks not matched above, such as fenced code and tables, are written out as
                    // Markdig's plain HTML here, whereas the library renders them with its own
                    // MudBlazor components, including code highlighting.
                    builder.AddMarkupContent(_seq++, ToHtml(block));
                    break;
            }
        }
    }

    private void RenderText(RenderTreeBuilder builder, Typo typo, ContainerInline? inlines)
    {
        builder.OpenComponent<MudText>(_seq++);
        builder.AddComponentParameter(_seq++, nameof(MudText.Typo), typo);
        builder.AddComponentParameter(_seq++, nameof(MudText.Color), TextColor);
        builder.AddComponentParameter(_seq++, nameof(MudText.ChildContent), (RenderFragment)(b => RenderInlines(b, inlines)));
        builder.CloseComponent();
    }

    private void RenderInlines(RenderTreeBuilder builder, ContainerInline? inlines)
    {
        if (inlines == null)
            return;

        foreach (var inline in inlines)
        {
            switch (inline)
            {
                case LiteralInline literal:
                    builder.AddContent(_seq++, literal.Content.ToString());
                    break;
                case LinkInline { IsImage: true } image:
                    builder.OpenComponent<MudImage>(_seq++);
                    builder.AddComponentParameter(_seq++, nameof(MudImage.Src), OverrideLinkUrl?.Invoke(image) ?? image.Url);
                    builder.AddComponentParameter(_seq++, nameof(MudImage.Alt), string.Concat(image.Descendants<LiteralInline>().Select(l => l.Content.ToString())));
                    builder.AddComponentParameter(_seq++, nameof(MudImage.Fluid), true);
                    builder.CloseComponent();
                    break;
                case LinkInline link:
                    RenderLink(builder, OverrideLinkUrl?.Invoke(link) ?? link.Url, b => RenderInlines(b, link));
                    break;
                case AutolinkInline autolink:
                    RenderLink(builder, autolink.Url, b => b.AddContent(0, autolink.Url));
                    break;
                case EmphasisInline emphasis:
                    builder.OpenElement(_seq++, emphasis.DelimiterChar == '~' ? "del" : emphasis.DelimiterCount >= 2 ? "strong" : "em");
                    RenderInlines(builder, emphasis);
                    builder.CloseElement();
                    break;
                case CodeInline code:
                    builder.OpenElement(_seq++, "code");
                    builder.AddContent(_seq++, code.Content);
                    builder.CloseElement();
                    break;
                case LineBreakInline lineBreak:
                    if (lineBreak.IsHard)
                        builder.AddMarkupContent(_seq++, "<br />");
                    else
                        builder.AddContent(_seq++, "\n");
                    break;
                case ContainerInline container:
                    RenderInlines(builder, container);
                    break;
                default:
                    builder.AddMarkupContent(_seq++, ToHtml(inline));
                    break;
            }
        }
    }

    private void RenderLink(RenderTreeBuilder builder, string? url, RenderFragment content)
    {
        var command = LinkCommand;
        builder.OpenComponent<MudLink>(_seq++);
        if (command == null)
        {
            builder.AddComponentParameter(_seq++, nameof(MudLink.Href), url);
            builder.AddComponentParameter(_seq++, nameof(MudLink.Target), "_blank");
        }
        else
        {
            builder.AddComponentParameter(_seq++, nameof(MudLink.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                if (command.CanExecute(url))
                    command.Execute(url);
            }));
        }
        builder.AddComponentParameter(_seq++, nameof(MudLink.Typo), ParagraphTypo);
        builder.AddComponentParameter(_seq++, nameof(MudLink.ChildContent), content);
        builder.CloseComponent();
    }

    private static string ToHtml(MarkdownObject markdown)
    {
        using var writer = new StringWriter();
        var renderer = new Markdig.Renderers.HtmlRenderer(writer);
        Pipeline.Setup(renderer);
        renderer.Render(markdown);
        return writer.ToString();
    }
}
