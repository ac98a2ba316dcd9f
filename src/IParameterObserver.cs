public interface IParameterObserver {

	void onParameterChanged (Parameter parameter);

}
