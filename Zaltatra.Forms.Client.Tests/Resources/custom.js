// custom script
var greeting = "hello!!";
