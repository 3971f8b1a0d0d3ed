#pragma warning disable 1591

namespace JalsaLix.Waiter.Shared.Components
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using JalsaLix.Waiter.Shared.Services;
    using MudBlazor;

    public partial class UberEatsSendMenuCard : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "usm");
            __builder.AddAttribute(2, "b-5bq4qplk23");
            __builder.AddMarkupContent(3, "<div class=\"usm-l\" b-5bq4qplk23><span class=\"usm-caption\" b-5bq4qplk23>Send Menu:</span></div>\r\n    ");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "usm-r");
            __builder.AddAttribute(6, "b-5bq4qplk23");
            __builder.AddMarkupContent(7, "<div class=\"usm-desc\" b-5bq4qplk23>\r\n            Push the menu picked above to Uber Eats now (the service also does it by itself after a menu change while Menu Sync is on).\r\n        </div>\r\n        ");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "usm-actions");
            __builder.AddAttribute(10, "b-5bq4qplk23");
            __builder.OpenComponent<global::MudBlazor.MudButton>(11);
            __builder.AddAttribute(12, "Variant", global::MudBlazor.Variant.Filled);
            __builder.AddAttribute(13, "Color", global::MudBlazor.Color.Warning);
            __builder.AddAttribute(14, "Size", global::MudBlazor.Size.Small);
            __builder.AddAttribute(15, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19.35 10.04C18.67 6.59 15.64 4 12 4 9.11 4 6.6 5.64 5.35 8.04 2.34 8.36 0 10.91 0 14c0 3.31 2.69 6 6 6h13c2.76 0 5-2.24 5-5 0-2.64-2.05-4.78-4.65-4.96zM14 13v4h-4v-4H7l5-5 5 5h-3z\"/>");
            __builder.AddAttribute(16, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(
                                   Send
            )));
            __builder.AddAttribute(17, "Disabled", _busy || !Session.CanWrite);
            __builder.AddAttribute(18, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(19, 
                     _busy ? "Sending…" : "SEND Menu"
                );
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(20, "\r\n            ");
            __builder.OpenComponent<global::MudBlazor.MudCheckBox<bool>>(21);
            __builder.AddAttribute(22, "Dense", true);
            __builder.AddAttribute(23, "Color", global::MudBlazor.Color.Primary);
            __builder.AddAttribute(24, "Disabled", _busy);
            __builder.AddAttribute(25, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
                      _skipImages
            ));
            __builder.AddAttribute(26, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _skipImages = __value, _skipImages))));
            __builder.AddAttribute(27, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(28, "Skip Sending Images");
            }
            ));
            __builder.CloseComponent();
             if (_ok is not null)
            {
                __builder.OpenComponent<global::MudBlazor.MudChip<string>>(29);
                __builder.AddAttribute(30, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<global::MudBlazor.Size>>(
                       global::MudBlazor.Size.Small
                ));
                __builder.AddAttribute(31, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<global::MudBlazor.Color>>(
                                                                     _ok == true ? Color.Success : Color.Error
                ));
                __builder.AddAttribute(32, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(33, 
                                                                                                                           _ok == true ? "Sent" : "Not sent"
                    );
                }
                ));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.CloseElement();
     if (!string.IsNullOrEmpty(_result))
    {
            __builder.AddMarkupContent(34, "<div class=\"usm-l\" b-5bq4qplk23><span class=\"usm-caption\" b-5bq4qplk23>Responses:</span></div>\r\n        ");
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "usm-r");
            __builder.AddAttribute(37, "b-5bq4qplk23");
            __builder.OpenElement(38, "pre");
            __builder.AddAttribute(39, "class", "usm-out");
            __builder.AddAttribute(40, "b-5bq4qplk23");
            __builder.AddContent(41, 
                     _result
            );
            __builder.CloseElement();
            __builder.CloseElement();
    }
            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
