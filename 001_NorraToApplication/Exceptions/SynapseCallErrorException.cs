/*
 * Describes a failed Synapse call. It is built either from a ProblemDetails response with its HTTP
 * status, or from a local processing problem with an inner exception.
 */
using System;
using NorraTo.Application.Services.SynapseService;

namespace NorraTo.Application.Exceptions
{
	public class SynapseCallErrorException : BusinessLogicException
	{
		public enum RequestProcessProblem
		{
			SerializationError,
			UnexpectedData,
			OverideProblemDetails,
			BadData,
			BadResponse
		}

		public ProblemDetails ProblemDetails { get; }
		public int HttpStatusCode { get; }
		
		public RequestProcessProblem? SpecificProblem { get; }

		public SynapseCallErrorException( ProblemDetails problemDetails, int httpStatus ) 
			: base( $"{problemDetails?.Title}:{problemDetails?.Detail}" )
		{
			// The stored ProblemDetails is never null after this constructor, so Message always
			// takes the ProblemDetails branch here.
			ProblemDetails = problemDetails ?? new ProblemDetails( "Нет деталей об ошибке" );
			HttpStatusCode = httpStatus;
		}

		public SynapseCallErrorException( string message ) : base( message )
		{
		}

		public SynapseCallErrorException( string message, Exception inner, RequestProcessProblem specificProblem): base( message, inner )
		{
			SpecificProblem = specificProblem;
		}

		/// <summary>
		/// Gives the title alone when Detail is empty, and otherwise "Title: Detail". The other
		/// constructors leave ProblemDetails null and fall back to the base message.
		/// </summary>
		public override string Message =>
			ProblemDetails != null
				? string.IsNullOrEmpty( ProblemDetails.Detail ) ? ProblemDetails.Title : $"{ProblemDetails.Title}: {ProblemDetails.Detail}"
				: base.Message;
	}
}
