/*
 * Shows a MudBlazor dialog for changing an order's state. It lists the active states from States
 * as coloured buttons and flags the one whose value equals Current. Each button is labelled with
 * the name for the service type in LevelType. Clicking a state closes the dialog with that state's
 * value as the Ok result, and CANCEL dismisses it without a result.
 */
using System.Collections.Generic;
using System.Linq;
using JalsaLix.ApiContracts;
using MudBlazor;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components.Pos
{
    public class PosOrderStateDialog:ComponentBase
    {
        /// <summary>
        /// The dialog instance is supplied by the enclosing dialog service, and Pick and Cancel end
        /// the dialog through it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        [Parameter] public List<OrderState_Api> States { get; set; } = null!;
        [Parameter] public int? Current { get; set; }
        [Parameter] public int? LevelType { get; set; }

        /// <summary>
        /// The result carries only orderstate_value, not the whole state object, so the caller
        /// receives the number it can compare with Current.
        /// </summary>
        private void Pick(OrderState_Api s) => MudDialog.Close(DialogResult.Ok(s.orderstate_value));
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// When MenuGridShared.CssColor returns null for the state's back colour, the button falls
        /// back to a #008000 background.
        /// </summary>
        private static string FamiliarStateStyle(OrderState_Api s) =>
            $"background:{MenuGridShared.CssColor(s.orderstate_backcolor) ?? "#008000"};";

        /// <summary>
        /// LevelType 10, 20 and 30 select the eat-in, takeaway and delivery names. For example,
        /// LevelType 20 with a blank takeaway name still yields orderstate_name, as do a null
        /// LevelType and any other value.
        /// </summary>
        private string StateName(OrderState_Api s)
        {
            // Per-service name fields first, fall back to default.
            var name = LevelType switch
            {
                10 => s.orderstate_name_eatin,
                20 => s.orderstate_name_takeaway,
                30 => s.orderstate_name_delivery,
                _ => null
            };
            return !string.IsNullOrWhiteSpace(name) ? name! : s.orderstate_name;
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudDialog>(0);
            __builder.AddAttribute(1, "TitleContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Order status");
            }
            ));
            __builder.AddAttribute(3, "DialogContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // A null States list counts as empty, and inactive states are dropped. So a
                // Current that is null, or that matches only an inactive state, leaves current
                // null and the label reads <NONE>.
                var states = (States ?? new()).Where(s => s.orderstate_is_active).ToList();
                var current = states.FirstOrDefault(s => s.orderstate_value == Current);
                // With no active states only the note and the CANCEL button appear.
                if (states.Count == 0)
                {
                    __builder2.AddMarkupContent(4, "<div class=\"temp-note\">No order states are configured.</div>");
                }
                else
                {
                    __builder2.OpenElement(5, "div");
                    __builder2.AddAttribute(6, "class", "tpick-label");
                    __builder2.AddContent(7, "Change Order State from \'");
                    __builder2.AddContent(8, current == null ? "<NONE>" : StateName(current));
                    __builder2.AddContent(9, "\'");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(10, "\r\n                ");
                    __builder2.OpenElement(11, "div");
                    __builder2.AddAttribute(12, "class", "tno-grid");
                    foreach (var s in states)
                    {
                        // Each button's click handler captures its own state, so Pick receives the
                        // state that was clicked.
                        var st = s;
                        __builder2.OpenElement(13, "button");
                        __builder2.AddAttribute(14, "type", "button");
                        __builder2.AddAttribute(15, "class", "tkey tno-level");
                        __builder2.AddAttribute(16, "style", FamiliarStateStyle(st));
                        __builder2.AddAttribute(17, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Pick(st)));
                        __builder2.OpenElement(18, "span");
                        __builder2.AddAttribute(19, "class", "tno-name");
                        __builder2.AddContent(20, StateName(st));
                        __builder2.CloseElement();
                        // The value is compared with Current directly, so at most the buttons
                        // whose value equals Current get the extra tag.
                        if (st.orderstate_value == Current)
                        {
                            __builder2.AddMarkupContent(21, "<span class=\"tno-extra\">current</span>");
                        }
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                }
            }
            ));
            __builder.AddAttribute(22, "DialogActions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(23, "button");
                __builder2.AddAttribute(24, "type", "button");
                __builder2.AddAttribute(25, "class", "tkey tkey--red tno-cancel");
                // Cancel closes the dialog without an Ok result, so the caller gets no state
                // value.
                __builder2.AddAttribute(26, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Cancel()));
                __builder2.AddContent(27, "CANCEL");
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
