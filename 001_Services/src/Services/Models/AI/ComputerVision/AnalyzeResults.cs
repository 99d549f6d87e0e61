/*
 * Holds the results of an analysis in three optional sections: tags with confidence scores, a
 * description with tags and captions, and detected objects with a rectangle and an optional
 * parent. Each section and array is nullable, so a missing section stays null rather than empty,
 * while every string property defaults to empty. All values are set only through object
 * initializers.
 */
namespace Selrodex.UnifiedClient.Services.Models.AI.ComputerVision
{
    public class AnalyzeResults
    {
        public TagResult[]? Tags { get; init; }
        public DescriptionResult? Description { get; init; }
        public ObjectResult[]? Objects { get; init; }

        public class TagResult
        {
            public double Confidence { get; init; }
            public string Name { get; init; } = string.Empty;
        }

        public class DescriptionResult
        {
            public string[]? Tags { get; init; }
            public CaptionResult[]? Captions { get; init; }

            public class CaptionResult
            {
                public double Confidence { get; init; }
                public string Text { get; init; } = string.Empty;
            }
        }

        public class ObjectResult
        {
            public double Confidence { get; init; }
            public string Object { get; init; } = string.Empty;
            /// <summary>
            /// Parent stays null when no parent entry is supplied.
            /// </summary>
            public ParentResult? Parent { get; init; }
            /// <summary>
            /// Rectangle is created with the object, so it is not null unless an initializer sets
            /// it so; its four integers default to zero.
            /// </summary>
            public RectangleResult Rectangle { get; init; } = new();
            public class RectangleResult
            {
                public int X { get; init; }
                public int Y { get; init; }
                public int W { get; init; }
                public int H { get; init; }
            }
            public class ParentResult
            {
                public double Confidence { get; init; }
                public string Object { get; init; } = string.Empty;
            }
        }
    }
}
