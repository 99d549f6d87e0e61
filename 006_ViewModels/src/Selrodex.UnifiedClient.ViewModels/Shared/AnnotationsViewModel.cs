using System.Drawing;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Selrodex.UnifiedClient.Services;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>
/// The AnnotationsViewModel keeps track of the IAnnotationCanvasViewModels controlling canvas's displaying remote annotations.
/// </summary>
/// <remarks>
/// 
/// The AnnotationsViewModel also keeps track of drawing operations.  Not to be used directly, used by the AnnotationCanvasViewModel.
/// 
/// Undo/Redo only affects the local user.  Undo allows the local user to remove all annotations regardless of which user created it.
/// After an undo, redo prunes future history of annotations created by the local user, but leaves annotations from other users.
/// 
/// So, if the local user draws, then another user draws, then the local user clears, then undo, all drawings will return.
/// If they then redo, another user's annotations are removed, but the local user's annotations are not re-added.
/// 
/// </remarks>
public class AnnotationsViewModel : ViewModelBase, IAnnotationsViewModel
{
    private readonly IAnnotationService _annotationService;
    private readonly IMapper _mapper;
    private List<IAnnotationCanvasViewModel> _viewModels = new();

    private List<Operation> _operations = new();             //list of all operations, operation[_operationIndex] contains the operation that will be next undone (undo), or next redone (redo)

    private class SetOperation
    {
        public string Id;
        public List<Models.AnnotationUserDM> Users = new();

        public SetOperation(string setId, string userId, Models.AnnotationItemDM item)
        {
            Id = setId;
            Models.AnnotationUserDM user = new(userId ?? String.Empty);
            user.Items.Add(new Models.AnnotationItemDM(item));
            Users.Add(user);
        }

        public SetOperation(Models.AnnotationSetDM set)
        {
            Id = set.Id;
            foreach (var user in set.Users)
            {
                Models.AnnotationUserDM setUser = new Models.AnnotationUserDM(user.UserId);
                foreach (var item in user.Items)
                {
                    setUser.Items.Add(new Models.AnnotationItemDM(item));
                }
                Users.Add(setUser);
            }
        }
    }

    private class Operation
    {
        public bool IsClear { get; private set; }   //true for clear, false for draw (because non-local users only changed locally)

        public List<SetOperation> SetOperations = new();

        public Operation(IAnnotationCanvasViewModel canvasViewModel, string userId, Models.AnnotationItemDM item)
        {
            IsClear = false;
            SetOperations.Add(new SetOperation(canvasViewModel.Set.Id, userId, item));
        }

        public Operation(List<IAnnotationCanvasViewModel> canvasViewModels)
        {
            IsClear = true;
            foreach (var viewModel in canvasViewModels)
            {
                if (viewModel.Set.HasAnnotations)
                {
                    SetOperations.Add(new SetOperation(viewModel.Set));
                }
            }
        }

        public string SetId => SetOperations[0].Id;

        public Models.AnnotationItemDM Item => SetOperations[0].Users[0].Items[0];
    }

    private int _operationIndex = 0;
    private int _ignoreClear = 0;

    public AnnotationsViewModel(IAnnotationService annotationService, IMapper mapper)
    {
        _annotationService = annotationService;
        _annotationService.NotificationRaised += HandleAnnotationServiceNotification;
        _mapper = mapper;
    }

    private bool _disposed = false;
    public void Dispose() {
        if (!_disposed) {
            _annotationService.NotificationRaised -= HandleAnnotationServiceNotification;
            _disposed = true;
        }
    }

    public bool IsAnnotationSetupComplete => _viewModels.Exists(vm => !String.IsNullOrEmpty(vm.Set.Id));

    /// <summary>
    /// Clear notification received from AnnotationService
    /// </summary>
    private void HandleAnnotationServiceNotification(Utility.Notification.NotificationArgs<AnnotationNotificationCode, object> args)
    {
        if (args.Code == AnnotationNotificationCode.Clear)
        {
            if (_ignoreClear > 0)
            {
                _ignoreClear--;
                return;
            }
            string setId = args.Message;
            string? userId = args.Payload as string;
            RemoveSetOperationsForUser(setId, userId);
            OnPropertyChanged("CanUndo");
            OnPropertyChanged("CanRedo");
        }
    }

    /// <summary>
    /// Each annotation canvas view model controls an annotation set and canvas
    /// </summary>
    public void AddViewModel(IAnnotationCanvasViewModel viewModel)       
    {
        if (!_viewModels.Contains(viewModel))
        {
            _viewModels.Add(viewModel);
            viewModel.ItemAdded += HandleItemAdded;
            viewModel.ItemsRemoved += HandleItemsRemoved;
        }
        //catch when the canvas doesn't have the drawing type set yet (Type sets the Type in all canvases)
        viewModel.Type = Type;
    }

    /// <summary>
    /// Don't listen for add or remove from a canvas that doesn't exist
    /// </summary>
    public void RemoveViewModel(IAnnotationCanvasViewModel viewModel)
    {
        if (_viewModels.Contains(viewModel))
        {
            _viewModels.Remove(viewModel);
            viewModel.ItemAdded -= HandleItemAdded;
            viewModel.ItemsRemoved -= HandleItemsRemoved;
        }
    }

    /// <summary>
    /// Gets or sets the AnnotationType. See the AnnotationType class for details.
    /// </summary>
    public Models.AnnotationTypeDM Type
    { 
        get { return _type; }
        set 
        {
            if (value != _type)
            {
                _type = value;

                //Update the view models' annotation types
                foreach (var viewModel in _viewModels)
                {
                    viewModel.Type = _type;
                }
            }
        }
    }
    private Models.AnnotationTypeDM _type;

    /// <summary>
    /// Gets or sets the annotation color. See the AnnotationCanvasBase class for details.
    /// </summary>
    public System.Drawing.Color Color     
    {
        get { return _annotationService.Color; }
        set 
        {             
            if (value != _annotationService.Color)
            {
                _annotationService.Color = value;

                OnPropertyChanged("Color");
            }
        }
    }

    /// <summary>
    /// Gets or sets the annotation thickness. See the AnnotationCanvasBase class for details.
    /// </summary>
    public int Thickness
    {
        get { return _annotationService.Thickness; }
        set 
        {             
            if (value != _annotationService.Thickness)
            {
                _annotationService.Thickness = value;

                OnPropertyChanged("Thickness");
            }
        }
    }

    /// <summary>
    /// Remove any future ops and add the new op.
    /// Set operation index to the end of the list.
    /// CanUndo = index > 0
    /// CanRedo = index < count
    /// </summary>
    private void HandleItemAdded(object sender, AnnotationAddedEventArgs args)
    {
        //New operations clear the redo list and set the index to the end of the list
        if (_operationIndex < _operations.Count)
        {
            _operations.RemoveRange(_operationIndex, _operations.Count - _operationIndex);
        }
        _operations.Add(new Operation(args.CanvasViewModel, _annotationService.LocalUserId, args.Item));
        _operationIndex = _operations.Count;

        OnPropertyChanged("CanUndo");
        OnPropertyChanged("CanRedo");
    }

    /// <summary>
    /// Remove the operations recorded for the canvas's annotation set.
    /// CanUndo = index > 0
    /// CanRedo = index < count
    /// </summary>
    private void HandleItemsRemoved(object sender, AnnotationRemovedEventArgs args)
    {
        //args.CanvasViewModel.Set.Id is set to empty for all annotation canvas viewmodels when:
        //Leaving a call
        //in some cases when starting a call
        //Changing the team for a team session
        RemoveSetOperationsForUser(args.CanvasViewModel.Set.Id, null);
        OnPropertyChanged("CanUndo");
        OnPropertyChanged("CanRedo");
    }

    /// <summary>
    /// Removes the given user's history from the operations of the set (all sets when setId is empty, all users when userId is empty).
    /// Clear is pruned by user.
    /// </summary>
    private void RemoveSetOperationsForUser(string setId, string userId)
    {
        /*  Undo clear  - clear
         *  
         *  Clear is all columns in operation[index], clearing only one row means all previous ops with that row will undo to that state
         *  so ex:
         *  a                     #user a added an annotation
         *  a.b                   #user b added an annotation
         *  a.b, c                #user c added an annotation
         *  a.b, clear c          #individual user removed
         *  a, clear b.c          #remove all annotations
         *  
         *  undo from here will have to remove the Annotation Set and All.BC state from history, so all that remains is A.
         *  
         *  removing added annotation is simple - you'd only associate a particular annotation with a particular set / user.
         */


        for (int i = _operations.Count - 1; i >= 0; i--)
        {
            Operation op = _operations[i];

            for (int j = op.SetOperations.Count - 1; j >= 0; j--)
            {
                SetOperation setOp = op.SetOperations[j];
                if (String.IsNullOrEmpty(setId) || setOp.Id == setId)
                {
                    RemoveOperationsForUser(setOp, userId);
                    if (setOp.Users.Count == 0)
                    {
                        op.SetOperations.Remove(setOp);
                    }
                }
            }

            if (op.SetOperations.Count == 0)
            {
                _operations.RemoveAt(i);
                if (_operationIndex > i)
                {
                    _operationIndex--;
                }
            }
        }
    }

    private void RemoveOperationsForUser(SetOperation setOp, string userId)
    {
        if (String.IsNullOrEmpty(userId))
        {
            if (setOp.Users.Count > 0)
            {
                setOp.Users.Clear();
            }
        }
        else
        {
            Models.AnnotationUserDM? removePtr = setOp.Users.FirstOrDefault(u => u.UserId == userId);
            if (removePtr != null)
            {
                setOp.Users.Remove(removePtr);
            }
        }
    }

    /// <summary>
    /// Indicates if there are active annotations that can be removed
    /// </summary>
    public bool CanErase {
        get
        {
            return _viewModels.Exists(vm => { 
                return vm.Set.Users.Exists(u => { 
                    return u.Items.Count > 0; 
                }); 
            });
        }
    }

    /// <summary>
    /// Indicates if undo is possible
    /// </summary>
    public bool CanUndo => _operationIndex > 0;

    /// <summary>
    /// Indicates if redo is possible
    /// </summary>
    public bool CanRedo => _operationIndex < _operations.Count;

    /// <summary>
    /// Removes all annotations from every annotation set.
    /// </summary>
    /// <param name="allowUndo">Undo for local users only</param>
    public async Task RemoveAllAnnotationsAsync(bool allowUndo = true)
    {
        if (allowUndo)
        {
            if (_operationIndex < _operations.Count)
            {
                _operations.RemoveRange(_operationIndex, _operations.Count - _operationIndex);
            }
            _operations.Add(new Operation(_viewModels));
            _operationIndex = _operations.Count;

            _ignoreClear = 0;
            foreach (var viewModel in _viewModels)
            {
                _ignoreClear += viewModel.Set.Users.Count;
            }
        }
        else
        {
            _operations.Clear();
            _operationIndex = 0;
        }

        //Tell the annotation service to remove the active annotation.
        foreach (var viewModel in _viewModels)
        {
            await _annotationService.RemoveAllAnnotationsAsync(viewModel.Set.Id);
        }
        OnPropertyChanged("CanUndo");
        OnPropertyChanged("CanRedo");
    }

    /// <summary>
    /// Operation[operation_index - 1] is the next to undo...  
    /// Operation_index 0 means there's nothing to undo.
    /// 
    /// Undo should still repaint
    /// 
    /// Undo (annotation) single: _operationIndex wasn't 0, reduce _operationIndex since we've removed one.
    /// </summary>
    public async Task UndoAsync()
    {
        if (_operationIndex > 0 && !String.IsNullOrEmpty(_annotationService.LocalUserId))
        {
            Operation operation = _operations[_operationIndex - 1];

            if (operation.IsClear)
            {
                await UndoClearAsync(operation);
            } 
            else
            {
                await UndoDrawAsync(operation);
            }

            OnPropertyChanged("CanUndo");
            OnPropertyChanged("CanRedo");
        }
    }

    /// <summary>
    /// Operation[operation_index] is the next to redo.
    /// Operation_index at the end of the list means there's nothing to redo.
    /// </summary>
    public async Task RedoAsync()
    {
        if (_operationIndex < _operations.Count && !String.IsNullOrEmpty(_annotationService.LocalUserId))
        {
            Operation operation = _operations[_operationIndex];

            if (operation.IsClear)
            {
                await RedoClearAsync(operation);
            }
            else
            {
                await RedoDrawAsync(operation);
            }

            OnPropertyChanged("CanUndo");
            OnPropertyChanged("CanRedo");
        }
    }

    /// <summary>
    /// Gather up the cleared users and reapply the annotations.
    /// Reduce operationIndex because we've undone a step.
    /// </summary>
    private async Task UndoClearAsync(Operation operation)
    {
        //Pull from the setoperation's set of users to find the items cleared by the user
        foreach (var setOp in operation.SetOperations)
        {
            foreach (var opUser in setOp.Users)
            {
                foreach (Models.AnnotationItemDM opItem in opUser.Items)
                {
                    //Update the current user's color when adding things back in case they've changed their color selection.
                    if (opUser.UserId == _annotationService.LocalUserId)
                    {
                        opItem.Color = Color;
                    }
                    await _annotationService.AddAnnotationItemAsync(setOp.Id, opUser.UserId, _mapper.Map<Services.Models.Annotation.AnnotationItem>(opItem));
                }
            }
        }

        _operationIndex--;
    }

    /// <summary>
    /// Remove the item added by the local user
    /// Reduce operationIndex because we've undone a step.
    /// </summary>
    private async Task UndoDrawAsync(Operation operation)
    {
        if (!String.IsNullOrEmpty(_annotationService.LocalUserId))
        {
            await _annotationService.RemoveAnnotationItemAsync(operation.SetId, _annotationService.LocalUserId, operation.Item.Guid);

            _operationIndex--;
        }
    }

    /// <summary>
    /// Remove all annotations again from each set in the operation, ignoring the clear notifications this causes.
    /// Increase operatingIndex because we've redone a step.
    /// </summary>
    private async Task RedoClearAsync(Operation operation)
    {
        _ignoreClear = 0;
        for (int i=0; i<operation.SetOperations.Count; ++i)
        {
            var setOp = operation.SetOperations[i];
            _ignoreClear += setOp.Users.Count;
            await _annotationService.RemoveAllAnnotationsAsync(setOp.Id);
        }
        _operationIndex++;
   }

    /// <summary>
    /// Just add it locally, since undo only impacts the local user.
    /// Increase operatingIndex because we've redone a step.
    /// </summary>
    private async Task RedoDrawAsync(Operation operation)
    {
        Models.AnnotationItemDM annotationItemDM = new Models.AnnotationItemDM(operation.Item);
        annotationItemDM.Color = Color;

        await _annotationService.AddLocalAnnotationItemAsync(operation.SetId, _mapper.Map<Services.Models.Annotation.AnnotationItem>(annotationItemDM));

        _operationIndex++;
    }
}
