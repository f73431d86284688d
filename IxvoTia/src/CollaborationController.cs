/*
 * Subscribes to an assistant's collaboration updates and passes the one whose id matches the
 * exchange to the view controller; observe cancels any earlier subscription first, and teardown
 * ends it.
 */
using Acheron;

namespace IxvoTia;

public sealed class CollaborationController
{
	public CollaborationViewController? vc;
	Scope scope = new Scope();

	public void observe( string assistantId, string exchangeId )
	{
		this.scope.cancel();
		this.scope = new Scope();

		Observers.messages
			.subscribeToCollaborations( assistantId )
			.sink( this.scope, collaborations =>
			{
				var collaboration = collaborations.FirstOrDefault( collaboration => collaboration.id == exchangeId );

				if ( collaboration is null )
					return;

				this.vc?.load( collaboration );
			} );
	}

	public void teardown()
	{
		this.scope.cancel();
	}
}
