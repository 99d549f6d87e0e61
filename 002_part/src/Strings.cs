/*
 * Holds the app-wide localizer and app name, and lets one settable value choose which vocabulary
 * (cases, tickets, collections, inspections or surveys) the collection-related labels use. Callers
 * set KnowledgeCollections.CurrentCollectionsTerm. Each label property switches on that value
 * every time it is read and returns the matching string member of the enclosing Strings class. A
 * later change to the setting therefore shows up on the next read.
 */
namespace Selrodex.UnifiedClient.Resources
{
    public static partial class Strings
    {
        /// <summary>
        /// One shared instance, created when the Strings type is initialised and never replaced,
        /// because the field is readonly.
        /// </summary>
        public static readonly StringLocalizer Localizer = new StringLocalizer();
        /// <summary>
        /// Starts as an empty string rather than null, so a read before assignment yields an empty
        /// string.
        /// </summary>
        public static string AppName { get; set; } = string.Empty;

        public static class KnowledgeCollections
        {
            /// <summary>
            /// Left uninitialised, so it holds the enum's zero value, Cases, and every label
            /// property below returns the case wording until it is set.
            /// </summary>
            public static CollectionsTerm CurrentCollectionsTerm { get; set; }

            /// <summary>
            /// Members take implicit values 0 to 4 in declared order, so moving Cases from first
            /// place would change the default term.
            /// </summary>
            public enum CollectionsTerm
            {
                Cases,
                Tickets,
                Collections,
                Inspections,
                Surveys
            }

            /// <summary>
            /// Cases has no branch of its own. It, and any cast value outside the declared members,
            /// falls to default and returns CaseTerm. The three properties below follow the same
            /// pattern.
            /// </summary>
            public static string SingularCollectionsTerm
            {
                get
                {
                    switch (CurrentCollectionsTerm)
                    {
                        case CollectionsTerm.Tickets:
                            return TicketTerm;
                        case CollectionsTerm.Collections:
                            return CollectionTerm;
                        case CollectionsTerm.Inspections:
                            return InspectionTerm;
                        case CollectionsTerm.Surveys:
                            return SurveyTerm;
                        default:
                            return CaseTerm;
                    }
                }
            }

            public static string PluralCollectionsTerm
            {
                get
                {
                    switch (CurrentCollectionsTerm)
                    {
                        case CollectionsTerm.Tickets:
                            return TicketsTerm;
                        case CollectionsTerm.Collections:
                            // Qualified with Strings because, inside this class, the bare name
                            // CollectionsTerm resolves to the nested enum rather than to the outer
                            // string member.
                            return Strings.CollectionsTerm;
                        case CollectionsTerm.Inspections:
                            return InspectionsTerm;
                        case CollectionsTerm.Surveys:
                            return SurveysTerm;
                        default:
                            return CasesTerm;
                    }
                }
            }

            /// <summary>
            /// Returns the single-item label for the selected term, for example ATicketTerm when
            /// Tickets is selected.
            /// </summary>
            public static string OneCollectionTerm
            {
                get
                {
                    switch (CurrentCollectionsTerm)
                    {
                        case CollectionsTerm.Tickets:
                            return ATicketTerm;
                        case CollectionsTerm.Collections:
                            return ACollectionTerm;
                        case CollectionsTerm.Inspections:
                            return AnInspectionTerm;
                        case CollectionsTerm.Surveys:
                            return ASurveyTerm;
                        default:
                            return ACaseTerm;
                    }
                }
            }

            /// <summary>
            /// Returns the details label for the selected term, for example InspectionDetails when
            /// Inspections is selected.
            /// </summary>
            public static string PluralCollectionDetails
            {
                get
                {
                    switch (CurrentCollectionsTerm)
                    {
                        case CollectionsTerm.Tickets:
                            return TicketDetails;
                        case CollectionsTerm.Collections:
                            return CollectionDetails;
                        case CollectionsTerm.Inspections:
                            return InspectionDetails;
                        case CollectionsTerm.Surveys:
                            return SurveyDetails;
                        default:
                            return CaseDetails;
                    }
                }
            }
        }
    }
}
