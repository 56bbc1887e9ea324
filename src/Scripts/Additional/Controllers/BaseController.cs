/*
 * Runs a controller's turns as queues of step-by-step commands. A subclass calls InitContext, then
 * CreateAndExecuteTurn with a callback that pushes commands, then calls Execute once per step
 * until it returns false. Each Execute advances only the head command by one step. A Command walks
 * its own states in order: a before-step, then its sub-commands in push order, then an after-step.
 * Commands reach shared state through IContext and can empty the turn through SkipTurn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO
{
	public abstract class BaseController<TCustomContext>
	{
		/// <summary>
		/// Passed to every turn created later; it stays null until InitContext runs.
		/// </summary>
		private Context _context;
		/// <summary>
		/// Non-null while a turn runs. Execute clears it once the turn has no commands left, and
		/// only then can a new turn start.
		/// </summary>
		private Turn _currentTurn;


		protected IContext BaseContext => _context;


		protected void InitContext( Savefile.MapData mapData, Savefile savefile, EventManager eventManager, ControllerLocker locker, TCustomContext customContext )
		{
			_context = new Context();
			_context.Init( mapData, savefile, eventManager, locker, customContext );
		}


		protected virtual void OnTurnStart() {}
		protected virtual void OnTurnEnd() {}


		/// <summary>
		/// Returns false while a turn is still running. The callback gets the new turn before
		/// OnTurnStart runs, so commands pushed there are already queued when the subclass reacts.
		/// </summary>
		protected bool CreateAndExecuteTurn( Action<ITurn> onInitTurn )
		{
			if (_currentTurn != null)
			{
				Debug.Log( "Can't start new turn." );
				return false;
			}

			Turn turn = new Turn(_context);
			_currentTurn = turn;
			onInitTurn?.Invoke(turn);
			
			OnTurnStart();

			return true;
		}

		/// <summary>
		/// Advances the running turn by one step. A turn still returns true on the step that
		/// removes its last command. The next call finds the queue empty, returns false and fires
		/// OnTurnEnd. A lone command with no sub-commands therefore takes three calls: before-step,
		/// after-step, empty check.
		/// </summary>
		protected bool Execute()
		{
			if (_currentTurn == null)
			{
				return false;
			}

			if (!_currentTurn.Execute())
			{
				_currentTurn = null;
				OnTurnEnd();
				return false;
			}

			return true;
		}
		

		protected enum CommandResult
		{
			Complete,
			Continue
		}

		protected interface IContext
		{
			Savefile.MapData MapData { get; }
			Savefile Savefile { get; }
			IEventManager EventManager { get; }
			IControllerLocker Locker { get; }
			TCustomContext CustomContext { get; }
		}


		protected interface ITurnForCommands
		{
			void SkipTurn();
		}
		
		protected interface ITurn : ITurnForCommands
		{
			void Push( ICommand command );
		}
		
		protected interface ICommandForSubCommands
		{
			void PushSubCommand( ICommand command );
		}
		
		protected interface ICommand
		{
			CommandResult Execute( IContext context );
		}
		
		protected abstract class Command : ICommand, ICommandForSubCommands
		{
			protected Command() {}

			void ICommandForSubCommands.PushSubCommand( ICommand command ) => PushSubCommand( command );
			
			/// <summary>
			/// Each call does one step. Continue keeps the command at the head of the turn, and
			/// Complete lets the turn drop it. A finished before-step still reports Continue, so
			/// the after-step runs on a later call. With two sub-commands that each finish in one
			/// step, the calls go: before, sub 0, sub 1, after.
			/// </summary>
			CommandResult ICommand.Execute( IContext context )
			{
				if (_state == ExecutionState.SelfExec)
				{
					CommandResult result = ExecuteBeforeChilds( context );

					if (result == CommandResult.Complete)
					{
						// The count is read after ExecuteBeforeChilds returns, so sub-commands it
						// pushes are included.
						if (_subCommands.Count > 0)
						{
							_state         = ExecutionState.SubExec;
							_subCommandIndex = 0;
						}
						else
						{
							_state = ExecutionState.AfterExec;
						}

						return CommandResult.Continue;
					}

					return result;
				}
				else if (_state == ExecutionState.SubExec)
				{
					ICommand command = _subCommands[_subCommandIndex];
					CommandResult result = command.Execute( context );

					if (result == CommandResult.Complete)
					{
						++_subCommandIndex;
						// Count is read again on every step, so sub-commands pushed while others
						// run are executed too.
						if (_subCommandIndex >= _subCommands.Count)
						{
							_state = ExecutionState.AfterExec;
						}

						return CommandResult.Continue;
					}

					return result;
				}
				else if (_state == ExecutionState.AfterExec)
				{
					ExecuteAfterChilds( context );
					_state = ExecutionState.Complete;
					return CommandResult.Complete;
				}


				return CommandResult.Complete;
			}
			
			

			protected void PushSubCommand( ICommand command )
			{
				_subCommands.Add( command );
			}
			
			protected virtual CommandResult ExecuteBeforeChilds( IContext context ) => CommandResult.Complete;
			protected virtual void ExecuteAfterChilds( IContext context ) {}


			private enum ExecutionState
			{
				SelfExec,
				SubExec,
				AfterExec,
				Complete
			}

			private int _subCommandIndex;
			private List<ICommand> _subCommands = new List<ICommand>();
			private ExecutionState _state;
		}
		
		private class Context : IContext
		{
			Savefile.MapData IContext.MapData => _mapData;
			Savefile IContext.Savefile => _savefile;
			IEventManager IContext.EventManager => _eventManager;
			IControllerLocker IContext.Locker => _locker;
			TCustomContext IContext.CustomContext => _customContext;

			public void Init( Savefile.MapData mapData, Savefile savefile, EventManager eventManager, ControllerLocker locker, TCustomContext customContext )
			{
				_mapData = mapData;
				_savefile = savefile;
				_eventManager = eventManager;
				_locker = locker;
				_customContext = customContext;
			}

			private Savefile.MapData _mapData;
			private Savefile _savefile;
			private EventManager _eventManager;
			private ControllerLocker _locker;
			private TCustomContext _customContext;
		}
		
		private class Turn : ITurn
		{
			public Turn( IContext context )
			{
				_context = context;
			}
			
			void ITurn.Push( ICommand command )
			{
				_commands.Add( command );
			}

			public bool Execute()
			{
				if (_commands.Count == 0)
				{
					return false;
				}

				// A command may call SkipTurn while it runs, which empties the list. The count
				// check below then returns false instead of removing from an empty list.
				CommandResult result = _commands[0].Execute( _context );

				if (_commands.Count > 0)
				{
					if (result != CommandResult.Continue)
					{
						_commands.RemoveAt( 0 );
					}

					return true;
				}

				return false;
			}

			void ITurnForCommands.SkipTurn()
			{
				_commands.Clear();
			}

			private List<ICommand> _commands = new List<ICommand>();
			private IContext _context;
		}
	}
}
