/*
 * Adds extension members that group connectors for display: a localized title for each
 * ConnectorCategory, a static list of every category, and the category each ConnectorSurface
 * belongs to. Together they let surfaces be bucketed by category, with each bucket labelled by its
 * title. The surface mapping only returns categories that title names explicitly.
 */
using System;
using System.Collections.Generic;
using Acheron;

namespace IxvoTia
{
    public static class ConnectorCategoryMitra
    {
        /// <summary>
        /// This is a C# extension block, so its members read as if they were declared on
        /// ConnectorCategory, for example category.title.
        /// </summary>
        extension(ConnectorCategory category)
        {
            public String title
            {
                get
                {
                    // Each listed case passes its English text through localization. Any other
                    // category value gets the Custom title.
                    switch (category)
                    {
                        case ConnectorCategory.essentials: return StringAcheron.get_localized("Essentials");
                        case ConnectorCategory.messaging: return StringAcheron.get_localized("Messaging");
                        case ConnectorCategory.emailCalendar: return StringAcheron.get_localized("Email & Calendar");
                        case ConnectorCategory.docs: return StringAcheron.get_localized("Docs & Files");
                        case ConnectorCategory.work: return StringAcheron.get_localized("Work");
                        case ConnectorCategory.health: return StringAcheron.get_localized("Health");
                        case ConnectorCategory.money: return StringAcheron.get_localized("Money");
                        default: return StringAcheron.get_localized("Custom");
                    }
                }
            }

            // This is a static extension member, read as ConnectorCategory.allCases.
            // Enum.GetValues returns every declared value as an array, ordered by underlying
            // numeric value, and the array already satisfies IReadOnlyList.
            public static IReadOnlyList<ConnectorCategory> allCases => Enum.GetValues<ConnectorCategory>();
        }

        extension(ConnectorSurface surface)
        {
            // Maps each surface to the category it is listed under.
            public ConnectorCategory category
            {
                get
                {
                    // Stacked case labels fall through to the return after the last label in their
                    // group. Exactly one surface maps to essentials and one to health.
                    switch (surface)
                    {
                        case ConnectorSurface.imessage:
                        case ConnectorSurface.whatsapp:
                        case ConnectorSurface.telegram:
                        case ConnectorSurface.teams:
                        case ConnectorSurface.slack:
                        case ConnectorSurface.discord: return ConnectorCategory.messaging;
                        case ConnectorSurface.appleMail:
                        case ConnectorSurface.gmail:
                        case ConnectorSurface.googleCalendar:
                        case ConnectorSurface.outlookMail:
                        case ConnectorSurface.outlookCalendar:
                        case ConnectorSurface.microsoftTodo:
                        case ConnectorSurface.calendly:
                        case ConnectorSurface.zoom: return ConnectorCategory.emailCalendar;
                        case ConnectorSurface.googleDrive:
                        case ConnectorSurface.googleDocs:
                        case ConnectorSurface.googleSheets:
                        case ConnectorSurface.googleSlides:
                        case ConnectorSurface.dropbox:
                        case ConnectorSurface.notion: return ConnectorCategory.docs;
                        case ConnectorSurface.github:
                        case ConnectorSurface.linear:
                        case ConnectorSurface.jira:
                        case ConnectorSurface.confluence:
                        case ConnectorSurface.monday:
                        case ConnectorSurface.lovable:
                        case ConnectorSurface.granola:
                        case ConnectorSurface.canva:
                        case ConnectorSurface.figma:
                        case ConnectorSurface.hubspot:
                        case ConnectorSurface.boldtrail: return ConnectorCategory.work;
                        case ConnectorSurface.googleHome: return ConnectorCategory.essentials;
                        case ConnectorSurface.withings: return ConnectorCategory.health;
                        // Any surface without a case here is filed under money. As a result, this
                        // getter never returns a category for which title falls back to Custom.
                        default: return ConnectorCategory.money;
                    }
                }
            }
        }
    }
}
