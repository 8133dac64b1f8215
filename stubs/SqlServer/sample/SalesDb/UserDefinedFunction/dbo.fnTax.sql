CREATE FUNCTION [dbo].[fnTax](@Amount money) RETURNS money AS
BEGIN
    RETURN @Amount * 0.10
END
