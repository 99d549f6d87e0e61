/*
 * Event argument types for change notifications on shared maps. Each one carries the identifiers
 * that scope the change and a Local flag supplied by whoever raises the event. Value-changed
 * events include the changed Key. Clear events leave it out because they apply to a whole scope.
 * The annotation types add SetId, and the per-user annotation types add UserId.
 */
using System;

namespace Selrodex.UnifiedClient.Services
{
   public class SharedMapValueChangedEventArgs : EventArgs
   {
      public string Key { get; }
      public bool Local { get; }

      public SharedMapValueChangedEventArgs(string key, bool local)
      {
         Key = key;
         Local = local;
      }
   }

   /// <summary>
   /// Inherits Key and Local, so handlers written for the base type also accept it.
   /// </summary>
   public class AnnotationSetSharedMapValueChangedEventArgs : SharedMapValueChangedEventArgs
   {
      public string SetId { get; }

      public AnnotationSetSharedMapValueChangedEventArgs(string setId, string key, bool local) : base(key, local)
      {
         SetId = setId;
      }
   }

   /// <summary>
   /// Not derived from the value-changed types, because a clear has no single key.
   /// </summary>
   public class AnnotationSetSharedMapClearEventArgs : EventArgs
   {
      public string SetId { get; }
      public bool Local { get; }

      public AnnotationSetSharedMapClearEventArgs(string setId, bool local)
      {
         SetId = setId;
         Local = local;
      }
   }

   /// <summary>
   /// Scopes a value change to one user within one annotation set.
   /// </summary>
   public class AnnotationUserSharedMapValueChangedEventArgs : EventArgs
   {
      public string SetId { get; }
      public string UserId { get; }
      public string Key { get; }
      public bool Local { get; }

      public AnnotationUserSharedMapValueChangedEventArgs(string setId, string userId, string key, bool local)
      {
         SetId = setId;
         UserId = userId;
         Key = key;
         Local = local;
      }
   }

   public class AnnotationUserSharedMapClearEventArgs : EventArgs
   {
      public string SetId { get; }
      public string UserId { get; }
      public bool Local { get; }

      public AnnotationUserSharedMapClearEventArgs(string setId, string userId, bool local)
      {
         SetId = setId;
         UserId = userId;
         Local = local;
      }
   }
}
